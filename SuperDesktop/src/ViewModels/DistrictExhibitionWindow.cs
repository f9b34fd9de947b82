/*
 * View model for a skin showcase that builds display entries from the skins in
 * ArrangeSkin.FunkySkins and applies the one the user selects. The constructor maps each known
 * skin name to an entry with a fixed image path and caption, skips unknown names, and preselects
 * the first entry. UsingSkinCommand looks the selected entry's Name back up in FunkySkins, reports
 * the choice and runs that skin's ApplyCommand.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using SuperDesktop.Helpers;
using SuperDesktop.Models;
using System.Collections.ObjectModel;

namespace SuperDesktop.ViewModels
{
    public class DistrictExhibitionWindow : ViewModelBase
    {
        /// <summary>
        /// Entries appear in the same order as their skins in FunkySkins, because the constructor
        /// adds them while iterating that list.
        /// </summary>
        private ObservableCollection<RadioStation> _radioStationsDAB;
        public ObservableCollection<RadioStation> RadioStationsDAB
        {
            get { return _radioStationsDAB; }
            // Both setters raise PropertyChanged even when the value is unchanged, so bindings
            // refresh whenever the collection or the selection is assigned.
            set { _radioStationsDAB = value; RaisePropertyChanged(nameof(RadioStationsDAB)); }
        }

        private RadioStation _selectedRadioStationDAB;
        public RadioStation SelectedRadioStationDAB
        {
            get { return _selectedRadioStationDAB; }
            set { _selectedRadioStationDAB = value; RaisePropertyChanged(nameof(SelectedRadioStationDAB)); }
        }

        public RelayCommand UsingSkinCommand { get; set; }

        public DistrictExhibitionWindow()
        {
            UsingSkinCommand = new RelayCommand(UsingSkinCommandExecute);
           

            RadioStationsDAB = new ObservableCollection<RadioStation>();

            // Only five skin names produce an entry, so any other skin in FunkySkins is left out
            // of the showcase. Each entry copies the skin's Name, which is the only link
            // UsingSkinCommandExecute has back to the skin.
            foreach (var skinItem in ArrangeSkin.FunkySkins)
            {
                switch (skinItem.Name)
                {
                    case "我爱学习":
                        RadioStationsDAB.Add(new RadioStation
                        {
                            Name = skinItem.Name,
                            ShortName = "BBC R1",
                            ImageSource = "/Images/我爱学习.png",
                            Text = "学习使我快乐"
                        });
                        break;

                    case "暴富":
                        RadioStationsDAB.Add(new RadioStation
                        {
                            Name = skinItem.Name,
                            ShortName = "BBC R1",
                            ImageSource = "/Images/暴富.png",
                            Text = "一夜暴富不是梦"
                        });
                        break;

                    case "夏日小雏菊":
                        RadioStationsDAB.Add(new RadioStation
                        {
                            Name = skinItem.Name,
                            ShortName = "BBC R1",
                            ImageSource = "/Images/夏日小雏菊.png",
                            Text = "夏日的雏菊，梦里的场景"
                        });
                        break;

                    case "克莱因蓝渐变":
                        RadioStationsDAB.Add(new RadioStation
                        {
                            Name = skinItem.Name,
                            ShortName = "BBC R1",
                            ImageSource = "/Images/克莱因蓝渐变.png",
                            Text = "渐变的魔力，简约的美感"
                        });
                        break;

                    case "顺其自然":
                        RadioStationsDAB.Add(new RadioStation
                        {
                            Name = skinItem.Name,
                            ShortName = "BBC R1",
                            ImageSource = "/Images/顺其自然.png",
                            Text = "顺其自然心情好，气出病来谁如意"
                        });
                        break;
                }
            }

            // At least one of the five names must be present in FunkySkins, because the first
            // entry is taken as the initial selection.
            SelectedRadioStationDAB = RadioStationsDAB[0];
        }

        public void UsingSkinCommandExecute()
        {
            foreach (var item in ArrangeSkin.FunkySkins)
            {
                // Matching is by name alone, so every skin whose Name equals the selected entry's
                // is reported and applied, not just the first match.
                if (item.Name == SelectedRadioStationDAB.Name)
                {
                    GeneralHelper.ReportArrangeSkinEvent("分区轮播页面", item.Name);
                    item.ApplyCommand.Execute(null);
                }
            }
        }
    }
}
