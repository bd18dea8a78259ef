/*
 * Backs a DNS settings screen: it holds a list of DNS entries, lets the user edit one through a
 * detached copy, and persists changes through ISettingsService. GetConfigs fills the list with the
 * stored entries and then appends one built-in, non-editable entry. Choosing an entry copies it
 * into TempDnsConfig, and Save writes that copy back or adds it as a new entry. SelectedDns is a
 * separate selection, the DNS in use, which GetSelectedConfig returns.
 */
using BrinoLia.UI.Interfaces;
using BrinoLia.UI.Models;
using BrinoLia.UI.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace BrinoLia.UI.ViewModels.Connections
{
    public class DnsSettingsViewModel : BaseModel, IDnsSettings
    {
        /*services*/
        ISettingsService settingsService;
        RadarRouting radarRouting;

        private ObservableCollection<DnsConfig> dnsConfigs;
        /// <summary>
        /// Created on first read, so the list exists before the load started by the constructor has
        /// added anything.
        /// </summary>
        public ObservableCollection<DnsConfig> DnsConfigs { get => dnsConfigs ?? (dnsConfigs = new ObservableCollection<DnsConfig>()); set { dnsConfigs = value; OnPropertyChanged("DnsConfigs"); } }


        private DnsConfig selectedDnsConfig;
        /// <summary>
        /// A non-null entry gets a fresh TempDnsConfig copy, so edits don't touch the listed entry
        /// until Save copies them back. Null leaves the previous copy in place.
        /// </summary>
        public DnsConfig SelectedDnsConfig { get => selectedDnsConfig; set
            {
                selectedDnsConfig = value;
                if (selectedDnsConfig!=null)
                {
                    TempDnsConfig = new DnsConfig
                    {
                        IsDefault=selectedDnsConfig.IsDefault,
                        IsEditable=selectedDnsConfig.IsEditable,
                        Name = selectedDnsConfig.Name,
                        PrimaryAddress = selectedDnsConfig.PrimaryAddress,
                        SecondaryAddress = selectedDnsConfig.SecondaryAddress
                    };
                }
            
                OnPropertyChanged("SelectedDnsConfig");

            }
        }
        private DnsConfig selectedDns;
        /// <summary>
        /// The entry in use, kept apart from the one being edited.
        /// </summary>
        public DnsConfig SelectedDns { get => selectedDns; set { selectedDns = value; OnPropertyChanged("SelectedDns"); } }




        private DnsConfig tempDnsConfig;
        public DnsConfig TempDnsConfig
        {
            // Unhooks the old copy first, so an abandoned copy no longer refreshes the commands.
            // Both commands are refreshed because their conditions read this property.
            get => tempDnsConfig; set
            {
                if (tempDnsConfig != null)
                    tempDnsConfig.PropertyChanged -= TempDnsConfig_PropertyChanged;
                tempDnsConfig = value;
                if (tempDnsConfig != null)
                    tempDnsConfig.PropertyChanged += TempDnsConfig_PropertyChanged;

                OnPropertyChanged("TempDnsConfig");
                SaveCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Any field change on the edit copy can flip whether Save or Delete is allowed.
        /// </summary>
        public void TempDnsConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveCommand.RaiseCanExecuteChanged();
            DeleteCommand.RaiseCanExecuteChanged();
        }


        private RelayCommand saveCommand;
        public RelayCommand SaveCommand => saveCommand ?? (saveCommand = new RelayCommand(saveExecute, canSave));

        private RelayCommand deleteCommand;
        public RelayCommand DeleteCommand => deleteCommand ?? (deleteCommand = new RelayCommand(deleteExecute, canDelete));

        private RelayCommand newConfigCommand;
        public RelayCommand NewConfigCommand => newConfigCommand ?? (newConfigCommand = new RelayCommand(newConfigExecute));










        /*cstor*/
        public DnsSettingsViewModel(ISettingsService settingsService, RadarRouting radarRouting)
        {
            this.settingsService = settingsService;
            this.radarRouting = radarRouting;
            // Not awaited; a failed load is only logged, since the continuation runs only on a
            // faulted task.
            GetConfigs().ContinueWith(t => RadarLogger.GetInstance().Logger.Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }










        private bool canSave()
        {
            if (TempDnsConfig != null)
            {
                if (TempDnsConfig.Name != "" && TempDnsConfig.IsEditable && !String.IsNullOrEmpty(TempDnsConfig.PrimaryAddress) && IPAddress.TryParse(TempDnsConfig.PrimaryAddress, out _))
                {
                    if (String.IsNullOrEmpty(TempDnsConfig.SecondaryAddress) || IPAddress.TryParse(TempDnsConfig.SecondaryAddress, out _))
                    {
                        if (SelectedDnsConfig != null)
                        {
                            if (TempDnsConfig.Name != SelectedDnsConfig.Name || TempDnsConfig.PrimaryAddress != SelectedDnsConfig.PrimaryAddress || TempDnsConfig.SecondaryAddress != SelectedDnsConfig.SecondaryAddress || TempDnsConfig.IsDefault != SelectedDnsConfig.IsDefault)
                                return true;

                        }
                        else { return true; }


                    }

                }

            }
            return false;

        }
        private async void saveExecute(object obj)
        {


            // An existing selection keeps its place in the list and takes the copied fields.
            // Otherwise the copy itself is added, and selecting it builds a new edit copy.
            if (SelectedDnsConfig != null)
            {
                SelectedDnsConfig.IsDefault = TempDnsConfig.IsDefault;
                SelectedDnsConfig.IsEditable = TempDnsConfig.IsEditable;
                SelectedDnsConfig.Name = TempDnsConfig.Name;
                SelectedDnsConfig.PrimaryAddress = TempDnsConfig.PrimaryAddress;
                SelectedDnsConfig.SecondaryAddress = TempDnsConfig.SecondaryAddress;

            }
            else
            {
                DnsConfigs.Add(TempDnsConfig);
                SelectedDnsConfig = TempDnsConfig;
            }



            // Keeps one default: every other entry, the built-in one included, loses the flag.
            if (TempDnsConfig.IsDefault)
            {
                foreach (var item in DnsConfigs)
                {
                    if (SelectedDnsConfig != item)
                    {
                        item.IsDefault = false;

                    }
                }

            }

            // Only editable entries are stored; GetConfigs recreates the built-in entry on each
            // load.
            settingsService.Current.DnsConfigs = DnsConfigs.Where(s => s.IsEditable).ToList();
            await settingsService.SaveAsync();


            SaveCommand.RaiseCanExecuteChanged();
            // The applied DNS moves to the first entry whose name matches the saved one.
            SelectedDns = DnsConfigs.FirstOrDefault(s => s.Name == TempDnsConfig.Name);
            // Rerunning the setter gives an edit copy equal to the saved entry, so Save is
            // disabled until the next edit.
            SelectedDnsConfig = SelectedDnsConfig;
            // Tells listeners of this class's own PropertyChanged event that the applied DNS may
            // have changed.
            OnDnsChanged();
        }



        /// <summary>
        /// Excludes the built-in entry, which is not editable.
        /// </summary>
        private bool canDelete()
        {
            return SelectedDnsConfig != null && SelectedDnsConfig.IsEditable;
        }

        private async void deleteExecute(object obj)
        {

            if (DnsConfigs.Contains(SelectedDnsConfig))
            {
                DnsConfigs.Remove(SelectedDnsConfig);
            }
            // As after a load, the built-in entry is default when no other entry is, and the
            // applied DNS falls back to the default once its entry is gone.
            if (!DnsConfigs.Any(s => s.IsDefault))
                DnsConfigs.First(s => !s.IsEditable).IsDefault = true;
            if (!DnsConfigs.Contains(SelectedDns))
                SelectedDns = DnsConfigs.FirstOrDefault(s => s.IsDefault);



            settingsService.Current.DnsConfigs = DnsConfigs.Where(s => s.IsEditable).ToList();
            await settingsService.SaveAsync();






            // The selection setter ignores null, so the edit copy must be cleared separately. With
            // both null, Save and Delete are disabled.
            SelectedDnsConfig = null;
            TempDnsConfig = null;
        }



        /// <summary>
        /// Clearing the selection first makes canSave treat the copy as new. It also makes Save add
        /// the copy instead of overwriting the previous entry.
        /// </summary>
        private void newConfigExecute(object obj)
        {
            SelectedDnsConfig = null;
            TempDnsConfig = new DnsConfig();
            TempDnsConfig.Name = DataEnumerator.SetNewName("Custom",DnsConfigs.Select(config=>config.Name).ToList());
            TempDnsConfig.IsEditable = true;
            SaveCommand.RaiseCanExecuteChanged();
        }



        public DnsConfig GetSelectedConfig()
        {
            return SelectedDns;
        }





        /// <summary>
        /// Stored entries keep their saved order. The built-in entry is default only when no stored
        /// entry is; if several are marked default, the first one becomes both selections.
        /// </summary>
        public async Task GetConfigs()
        {
            await settingsService.LoadAsync();
            var hasDefault = false;
            var def = new DnsConfig
            {
                IsEditable = false,
                Name = "رادار",
                PrimaryAddress = "10.202.10.10",
                SecondaryAddress = "10.202.10.11",
            };

            foreach (var item in settingsService.Current.DnsConfigs)
            {
                DnsConfigs.Add(item);
                if (item.IsDefault)
                {
                    hasDefault = true;
                }
            }
            if (!hasDefault)
            {
                def.IsDefault = true;
            }

            DnsConfigs.Add(def);
            SelectedDnsConfig = DnsConfigs.FirstOrDefault(conf => conf.IsDefault);
            SelectedDns = DnsConfigs.FirstOrDefault(conf => conf.IsDefault);
        }



        /// <summary>
        /// Within this class only OnDnsChanged raises this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnDnsChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(""));

        }









    }
}
