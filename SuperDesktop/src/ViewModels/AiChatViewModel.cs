/*
 * Runs an AI chat panel: it keeps a list of saved sessions, shows working copies of the selected
 * session's messages in Messages, and streams replies from the chat client into an assistant
 * message. Sessions come from the history store at construction, and switching, sending, creating
 * or deleting a session writes the list back through SaveCurrentSession or historyStore.Save.
 * IsLoading gates most actions while a reply streams. A cancellation token source exists only for
 * the length of one send. Non-VIP users are held to a daily question count kept in the app's local
 * store.
 */
using Netpower.AppBase;
using SuperDesktop.Helpers;
using SuperDesktop.Mvvm;
using SuperDesktop.Models;
using SuperDesktop.Services;
using SuperDesktop.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SuperDesktop.ViewModels
{
    public sealed class AiChatViewModel : ViewModelBase
    {
        /// <summary>
        /// Free questions per calendar day for non-VIP users. With 3, sends that read counts 0, 1
        /// and 2 go through, and a fourth send on the same day reads 3 and shows the subscribe
        /// dialog.
        /// </summary>
        private const int AiQuestionAndAnswerDailyLimit = 3;
        private const string AiQuestionAndAnswerCountKey = "AiQuestionAndAnswerCount";
        private const string AiQuestionAndAnswerDateKey = "AiQuestionAndAnswerDate";
        private readonly YiyanChatClient chatClient = new YiyanChatClient(App.Config.AiChatBaseUrl);
        private readonly AiChatHistoryStore historyStore = new AiChatHistoryStore();
        /// <summary>
        /// Created for each send, then disposed and set to null in its finally block;
        /// StopGenerating cancels it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private AiChatSession selectedSession;
        private string inputText;
        private bool isLoading;

        /// <summary>
        /// Holds clones of the selected session's messages, which the UI edits and streaming
        /// changes; they reach the session only when SaveCurrentSession copies them back.
        /// </summary>
        public ObservableCollection<AiChatMessage> Messages { get; } = new ObservableCollection<AiChatMessage>();

        public AiChatViewModel()
        {
            // An empty history gets a fresh session with a welcome message, so the panel always
            // has one to select.
            Sessions = historyStore.Load();
            if (!Sessions.Any())
            {
                Sessions.Add(CreateSession());
            }

            // Send and Stop have no can-execute check; their methods test IsLoading themselves.
            // Copy's check ignores IsLoading, so the IsLoading setter does not refresh it.
            SendMessageCommand = new RelayCommand(async () => await SendMessageAsync());
            StopCommand = new RelayCommand(StopGenerating);
            NewChatCommand = new RelayCommand(NewChat, () => !IsLoading);
            DeleteSessionCommand = new RelayCommand<AiChatSession>(DeleteSession, p => !IsLoading && p != null);
            RegenerateCommand = new RelayCommand<AiChatMessage>(Regenerate, CanRegenerate);
            CopyCommand = new RelayCommand<AiChatMessage>(CopyMessage, CanCopyMessage);

            // Assigns the field directly rather than through the setter, so nothing is saved
            // before a session is selected.
            selectedSession = Sessions.FirstOrDefault();
            LoadSessionMessages(selectedSession);
        }

        public ObservableCollection<AiChatSession> Sessions { get; }

        public AiChatSession SelectedSession
        {
            get => selectedSession;
            set
            {
                // Switching is ignored while a reply streams, so chunks keep landing in the
                // session that asked. The outgoing session is saved without bumping UpdatedAt or
                // moving it.
                if (!ReferenceEquals(selectedSession, value) && value != null && !IsLoading)
                {
                    SaveCurrentSession(refreshUpdatedAt: false);
                    Set(nameof(SelectedSession), ref selectedSession, value);
                    LoadSessionMessages(selectedSession);
                }
            }
        }

        public string InputText
        {
            // Never returns null, so callers can Trim without a null check.
            get => inputText ?? string.Empty;
            set => Set(nameof(InputText), ref inputText, value);
        }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                // Re-raises can-execute so bound buttons enable or disable as streaming starts and
                // ends.
                Set(nameof(IsLoading), ref isLoading, value);
                NewChatCommand?.RaiseCanExecuteChanged();
                DeleteSessionCommand?.RaiseCanExecuteChanged();
                RegenerateCommand?.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand SendMessageCommand { get; }

        public RelayCommand StopCommand { get; }

        public RelayCommand NewChatCommand { get; }

        public RelayCommand<AiChatSession> DeleteSessionCommand { get; }

        public RelayCommand<AiChatMessage> RegenerateCommand { get; }

        public RelayCommand<AiChatMessage> CopyCommand { get; }

        /// <summary>
        /// Cancelling only signals the stream; the send's finally block saves again once it
        /// unwinds.
        /// </summary>
        public void Cancel()
        {
            StopGenerating();
            SaveCurrentSession(refreshUpdatedAt: false);
        }

        private async Task SendMessageAsync()
        {
            if (IsLoading || string.IsNullOrWhiteSpace(InputText))
            {
                return;
            }

            // VIP users skip the counting entirely.
            if (!CanUseAiChat())
            {
                // Today as a yyyyMMdd integer. A stored date other than today resets the count, so
                // a count of 3 saved yesterday reads as 0 today and is stored back as 1.
                var today = int.Parse(DateTime.Today.ToString("yyyyMMdd"));
                var savedDate = Netpower.AppBase.AppManager.Current.DataManager.LocalStore.TryGet<int>(AiQuestionAndAnswerDateKey, out var dateValue) ? dateValue : 0;
                var count = savedDate == today && Netpower.AppBase.AppManager.Current.DataManager.LocalStore.TryGet<int>(AiQuestionAndAnswerCountKey, out var countValue) ? countValue : 0;
                if (count >= AiQuestionAndAnswerDailyLimit)
                {
                    ShowAiChatLimitVipDialog();
                    return;
                }

                // The count goes up before the request is made, so a failed or stopped request
                // still uses a question.
                Netpower.AppBase.AppManager.Current.DataManager.LocalStore.Set(AiQuestionAndAnswerCountKey, count + 1);
                Netpower.AppBase.AppManager.Current.DataManager.LocalStore.Set(AiQuestionAndAnswerDateKey, today);
            }

            GeneralHelper.ReportButtonClickEvent("AI助手", "发送");
            SDTrackHelper.ReportAiMessageSubmit(InputText.Trim().Length, "ai_chat");
            EnsureSelectedSession();

            // Clearing InputText before the request keeps it empty if the user switches away.
            var question = InputText.Trim();
            InputText = string.Empty;
            var userMessage = new AiChatMessage
            {
                Role = "user",
                Content = question
            };
            Messages.Add(userMessage);

            // Starts with placeholder text that the first chunk replaces. RelatedQuestion lets
            // Regenerate resend the question from the answer.
            var assistantMessage = new AiChatMessage
            {
                Role = "assistant",
                Content = LanguageHelper.GetResourceValue("L_Ui_Thinking"),
                RelatedQuestion = question
            };
            Messages.Add(assistantMessage);
            // Saves before the request so the question persists even if the request fails. It also
            // titles the session and moves it to the top.
            SaveCurrentSession(refreshUpdatedAt: true);

            cancellationTokenSource = new CancellationTokenSource();
            IsLoading = true;
            var hasReply = false;
            try
            {
                // Excludes the placeholder so its text is not sent back as history.
                var requestMessages = BuildRequestMessages(assistantMessage);
                await chatClient.SendMessageStreamAsync(requestMessages, chunk =>
                {
                    // Each chunk is marshalled onto the WPF UI thread before it touches the bound
                    // message. The first chunk wipes the placeholder and later chunks append.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (!hasReply)
                        {
                            assistantMessage.Content = string.Empty;
                            hasReply = true;
                        }

                        assistantMessage.Content += chunk;
                    });
                }, cancellationTokenSource.Token);

                // The stream ended without sending any chunk.
                if (!hasReply)
                {
                    assistantMessage.Content = LanguageHelper.GetResourceValue("L_Ui_NoReplyWasReceivedPleaseTryAgain");
                }
            }
            catch (OperationCanceledException)
            {
                // A stop before any chunk shows a stopped notice. Partial text already received is
                // kept.
                if (!hasReply)
                {
                    assistantMessage.Content = LanguageHelper.GetResourceValue("L_Ui_GenerationStopped");
                }
            }
            catch (ObjectDisposedException)
            {
                if (!hasReply)
                {
                    assistantMessage.Content = LanguageHelper.GetResourceValue("L_Ui_GenerationStopped");
                }
            }
            catch (Exception ex)
            {
                // Any other error replaces the content, including partial text, with the formatted
                // failure message.
                assistantMessage.Content = string.Format(LanguageHelper.GetResourceValue("L_Ui_RequestFailed"), ex.Message);
            }
            finally
            {
                // Saves the final content, releases the token source and clears IsLoading, which
                // re-enables the gated commands.
                SaveCurrentSession(refreshUpdatedAt: true);
                cancellationTokenSource?.Dispose();
                cancellationTokenSource = null;
                IsLoading = false;
            }
        }

        private static void ShowAiChatLimitVipDialog()
        {
            var diag = new MsgBoxDialog
            {
                OKText = LanguageHelper.GetResourceValue("L_ShowWindow_25"),
                CancelText = LanguageHelper.GetResourceValue("L_Ui_MaybeLater"),
                ShowCancel = true,
                ShowNotPromptAgain = false
            };

            // Only the OK choice opens the VIP page, tagged with the send-limit source.
            if (diag.ShowDialog(LanguageHelper.GetResourceValue("L_Ui_DailyFreeConversationLimitReached"), LanguageHelper.GetResourceValue("L_Ui_SubscribeToContinueChatting")))
            {
                VIPManagHelper.OpenDefaultVIP("AiChatSendLimit");
            }
        }

        private static bool CanUseAiChat()
        {
            return AppManager.Current.Account.User.IsVip;
        }

        /// <summary>
        /// Builds the history for the request. It drops the current placeholder, welcome messages,
        /// other roles and blank content. The new question is the last user entry. Clones keep the
        /// request separate from the bound objects.
        /// </summary>
        private IEnumerable<AiChatMessage> BuildRequestMessages(AiChatMessage currentAssistantMessage)
        {
            return Messages
                .Where(p => !ReferenceEquals(p, currentAssistantMessage))
                .Where(p => !p.IsWelcome)
                .Where(p => p.Role == "user" || p.Role == "assistant")
                .Where(p => !string.IsNullOrWhiteSpace(p.Content))
                .Select(CloneMessage)
                .ToList();
        }

        private void StopGenerating()
        {
            if (!IsLoading)
            {
                return;
            }

            // Only signals cancellation; message text and IsLoading are settled in
            // SendMessageAsync.
            cancellationTokenSource?.Cancel();
        }

        private void NewChat()
        {
            if (IsLoading)
            {
                return;
            }

            GeneralHelper.ReportButtonClickEvent("AI助手", "新增对话");
            // The current session is saved without reordering. The new one goes to the top and is
            // assigned through Set, bypassing the setter's second save.
            SaveCurrentSession(false);
            var session = CreateSession();
            Sessions.Insert(0, session);
            Set(nameof(SelectedSession), ref selectedSession, session);
            LoadSessionMessages(session);
            historyStore.Save(Sessions);
        }

        private void DeleteSession(AiChatSession session)
        {
            if (IsLoading || session == null)
            {
                return;
            }

            // Checked before removal, while the reference is still in the list.
            var removingSelectedSession = ReferenceEquals(session, selectedSession);
            Sessions.Remove(session);
            // Keeps at least one session in the list.
            if (!Sessions.Any())
            {
                Sessions.Add(CreateSession());
            }

            if (removingSelectedSession)
            {
                // Falls back to the first remaining session, which is the most recently updated
                // one.
                Set(nameof(SelectedSession), ref selectedSession, Sessions.FirstOrDefault());
                LoadSessionMessages(selectedSession);
            }

            historyStore.Save(Sessions);
        }

        /// <summary>
        /// Runs as an ordinary send through SendMessageCommand. It adds a new question and answer
        /// pair, counts against the daily limit and does not replace the old answer.
        /// </summary>
        private void Regenerate(AiChatMessage message)
        {
            var question = GetRegenerateQuestion(message);
            if (IsLoading || string.IsNullOrWhiteSpace(question))
            {
                return;
            }

            InputText = question;
            SendMessageCommand.Execute(null);
        }

        private bool CanRegenerate(AiChatMessage message)
        {
            return !IsLoading && !string.IsNullOrWhiteSpace(GetRegenerateQuestion(message));
        }

        private string GetRegenerateQuestion(AiChatMessage message)
        {
            if (message == null)
            {
                return string.Empty;
            }

            // A user message resends its own text, and an answer resends the question saved with
            // it. Welcome messages have neither, so they cannot regenerate.
            return message.Role == "user" ? message.Content : message.RelatedQuestion;
        }

        private void CopyMessage(AiChatMessage message)
        {
            if (message == null || string.IsNullOrWhiteSpace(message.Content))
            {
                return;
            }

            try
            {
                // Clipboard calls can throw when another process holds the clipboard.
                System.Windows.Clipboard.SetText(message.Content);
            }
            catch
            {
                // Ignore clipboard access errors to avoid interrupting the chat flow.
            }
        }

        private bool CanCopyMessage(AiChatMessage message)
        {
            return message != null && !string.IsNullOrWhiteSpace(message.Content);
        }

        private void EnsureSelectedSession()
        {
            if (selectedSession != null)
            {
                return;
            }

            var session = CreateSession();
            // New sessions go at index 0, matching the newest-first order kept by
            // MoveSessionToTop.
            Sessions.Insert(0, session);
            Set(nameof(SelectedSession), ref selectedSession, session);
            LoadSessionMessages(session);
        }

        private AiChatSession CreateSession()
        {
            var now = DateTime.Now;
            var session = new AiChatSession
            {
                Id = Guid.NewGuid().ToString("N"),
                CreatedAt = now,
                UpdatedAt = now
            };
            // Every new session starts with a welcome message. It is left out of requests and
            // titles because it is an assistant message marked IsWelcome.
            session.Messages.Add(CreateWelcomeMessage(LanguageHelper.GetResourceValue("L_Ui_HelloIAmYourAIAssistantAsk")));
            return session;
        }

        private static AiChatMessage CreateWelcomeMessage(string content)
        {
            return new AiChatMessage
            {
                Role = "assistant",
                Content = content,
                IsWelcome = true
            };
        }

        private void LoadSessionMessages(AiChatSession session)
        {
            Messages.Clear();
            if (session == null)
            {
                return;
            }

            // A stored session with no messages is given a welcome message. This changes the
            // stored session object itself.
            if (session.Messages == null || !session.Messages.Any())
            {
                session.Messages = new ObservableCollection<AiChatMessage>
                {
                    CreateWelcomeMessage(LanguageHelper.GetResourceValue("L_Ui_HelloIAmYourAIAssistantAsk"))
                };
            }

            foreach (var message in session.Messages)
            {
                // Clones, so UI edits stay out of the session until it is saved.
                Messages.Add(CloneMessage(message));
            }
        }

        private void SaveCurrentSession(bool refreshUpdatedAt)
        {
            if (selectedSession == null)
            {
                return;
            }

            // Replaces the session's list with fresh clones rather than sharing the displayed
            // objects.
            selectedSession.Messages = new ObservableCollection<AiChatMessage>(Messages.Select(CloneMessage));
            // Only sends pass true; switching, cancelling and new chat keep the order and
            // timestamp.
            if (refreshUpdatedAt)
            {
                selectedSession.UpdatedAt = DateTime.Now;
                UpdateSessionTitle(selectedSession);
                MoveSessionToTop(selectedSession);
            }

            historyStore.Save(Sessions);
        }

        private void UpdateSessionTitle(AiChatSession session)
        {
            if (session == null)
            {
                return;
            }

            // The title comes from the first non-blank user message. A 25-character question
            // becomes its first 18 characters plus "...", and 18 or fewer characters stay as they
            // are.
            var firstUserMessage = Messages.FirstOrDefault(p => p.Role == "user" && !string.IsNullOrWhiteSpace(p.Content))?.Content;
            if (string.IsNullOrWhiteSpace(firstUserMessage))
            {
                return;
            }

            session.Title = firstUserMessage.Length <= 18 ? firstUserMessage : firstUserMessage.Substring(0, 18) + "...";
        }

        private void MoveSessionToTop(AiChatSession session)
        {
            var index = Sessions.IndexOf(session);
            // An index of 0 is already at the top, and -1 means the session is not in the list;
            // neither moves.
            if (index > 0)
            {
                Sessions.Move(index, 0);
            }
        }

        /// <summary>
        /// Copies the four fields into a new object, so changing one copy's properties leaves the
        /// other unchanged.
        /// </summary>
        private static AiChatMessage CloneMessage(AiChatMessage message)
        {
            return new AiChatMessage
            {
                Role = message.Role,
                Content = message.Content,
                RelatedQuestion = message.RelatedQuestion,
                IsWelcome = message.IsWelcome
            };
        }
    }
}
