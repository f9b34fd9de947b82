/*
 * One entry of the todo list, saved with the configuration in TodoItems. IsEditing only switches
 * the list between text and edit box, so it is not saved.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace SuperDesktop.Models
{
    public class TodoItem : INotifyPropertyChanged
    {
        private bool isEditing;
        private string todo;

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime Date { get; set; }
        public string Todo
        {
            get => todo;
            set
            {
                todo = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Todo)));
            }
        }
        public bool Completed { get; set; }

        [JsonIgnore]
        public bool IsEditing
        {
            get => isEditing;
            set
            {
                isEditing = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEditing)));
            }
        }
    }
}
