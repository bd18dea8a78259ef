/*
 * Keeps the notification list shown to the user in step with both the settings store and the
 * server. On construction it loads saved settings and fills the list with the stored
 * notifications. It then asks the server for messages past the stored state, appends those whose
 * date parses, saves the merged list and the new state, and swaps in a newest-first copy.
 * Dismissing one or all entries edits the same collection and writes it back to settings, while a
 * reload asks the server from state 0 and adds back only messages not already present. Three
 * further commands open external pages looked up by key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BrinoLia.UI.Interfaces;
using BrinoLia.UI.Models;
using BrinoLia.UI.Tools;
using System.Collections.ObjectModel;

namespace BrinoLia.UI.ViewModels;

public class NotificationViewModel : BaseModel
{
    /// <summary>
    /// Backing store, created on first read of NotificationModels; the handlers add to it and then
    /// replace it wholesale with a sorted copy.
    /// </summary>
    private ObservableCollection<NotificationModel> notificationModels;
    private ISettingsService settingsService;
    private readonly RadarRouting radarRouting;
    private RelayCommand contactCommand;
    private RelayCommand pancoCommand;
    private RelayCommand virastyCommand;
    private RelayCommand checkNotificationCommand;
    private RelayCommand checkAllCommand;
    private RelayCommand reloadAllMessagesCommand;

    /// <summary>
    /// Each command property builds its RelayCommand on first access and returns that same instance
    /// afterwards, so every binding gets one object.
    /// </summary>
    public RelayCommand ContactCommand
    {
        get
        {
            return contactCommand ?? (contactCommand = new RelayCommand(site));
        }
    }

    public RelayCommand PancoCommand
    {
        get
        {
            return pancoCommand ?? (pancoCommand = new RelayCommand(panco));
        }
    }

    public RelayCommand VirastyCommand
    {
        get
        {
            return virastyCommand ?? (virastyCommand = new RelayCommand(virasty));
        }
    }

    public RelayCommand CheckNotificationCommand
    {
        get
        {
            return checkNotificationCommand ?? (checkNotificationCommand = new RelayCommand(checkNotif));
        }
    }

    public RelayCommand CheckAllCommand
    {
        get
        {
            return checkAllCommand ?? (checkAllCommand = new RelayCommand(checkAll));
        }
    }

    public RelayCommand ReloadAllMessagesCommand
    {
        get
        {
            return reloadAllMessagesCommand ?? (reloadAllMessagesCommand = new RelayCommand(reloadAllMessages));
        }
    }


    public ObservableCollection<NotificationModel> NotificationModels
    {
        get
        {
            return notificationModels ?? (notificationModels = new ObservableCollection<NotificationModel>());
        }
        set
        {
            // Assigning, even the same instance, raises the change notice, which the handlers rely
            // on to make the view re-read the list.
            notificationModels = value;
            OnPropertyChanged("NotificationModels");
        }
    }

    public NotificationViewModel(ISettingsService settingsService, RadarRouting radar)
    {
        radarRouting = radar;
        this.settingsService = settingsService;
        // The load is not awaited, so construction returns at once; a fault is only written to the
        // log, and the list keeps whatever was added before the failure.
        getNotifications().ContinueWith(t => RadarLogger.GetInstance().Logger.Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
    }

    private async Task getNotifications()
    {
        // The stored state is sent to the server, and 0 is sent when none has been saved; reload
        // also sends 0.
        int state = 0;
        // Settings must be loaded before Current is read below.
        await settingsService.LoadAsync();
        if (settingsService.Current.NotificationsState !=0)
        { 
            state = settingsService.Current.NotificationsState;
        }

        // Stored notifications go in first, so server messages are appended after them and the
        // final sort orders both groups together.
        if(settingsService.Current.Notifications.Count > 0)
        { 
            foreach(var notification in settingsService.Current.Notifications)
            { 
                NotificationModels.Add(notification);
            }
        }

        ServerNotification result = await radarRouting.GetNotifications(state);

        // Only a status that converts to 1 counts as success; otherwise nothing is merged or
        // saved, but the list is still sorted below.
        if (result != null && Convert.ToInt32(result.StatusCode) == 1)
        {
            foreach (var message in result.result.messages)
            {
                DateTime tryparseResult;
                // The date must match exactly: four-digit year, month and day separated by
                // slashes, then a space and 24-hour hours and minutes. A message whose date fails
                // this is skipped silently.
                var sucess = DateTime.TryParseExact(message.date, "yyyy/MM/dd HH:mm",
                                       CultureInfo.InvariantCulture, DateTimeStyles.None, out tryparseResult);
                if (sucess)
                {
                    NotificationModel news = new NotificationModel();
                    news.Message = message.message;
                    news.Title = message.title;
                    news.Date = tryparseResult;
                    // New entries start closed.
                    news.IsMessageOpen = false;
                    NotificationModels.Add(news);
                }
            }
            // The whole merged list, stored entries included, replaces the saved list, and the
            // state returned by the server is kept so the next load sends it.
            settingsService.Current.Notifications = NotificationModels.ToList();
            settingsService.Current.NotificationsState = result.result.newState;
            await settingsService.SaveAsync();

        }

        // A new sorted collection replaces the old one and the setter raises the change notice;
        // for example, entries at 10:00, 12:00 and 11:00 end up as 12:00, 11:00, 10:00.
        NotificationModels = new ObservableCollection<NotificationModel>(NotificationModels.OrderByDescending(n => n.Date));
    }

    private async void site(object obj)
    {
        try
        {
            string site = await radarRouting.GetSelectedSocialMedia("website");
            if (site == null)
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.company.example") { UseShellExecute = true });
            }
            else
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://" + site) { UseShellExecute = true });

            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Works the same as site, with the lookup key panco.
    /// </summary>
    private async void panco(object obj)
    {
        try
        {
            string site = await radarRouting.GetSelectedSocialMedia("panco");
            if (site == null)
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.company.example") { UseShellExecute = true });
            }
            else
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://" + site) { UseShellExecute = true });

            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Works the same as site, with the lookup key virasty.
    /// </summary>
    private async void virasty(object obj)
    {
        try
        {
            string site = await radarRouting.GetSelectedSocialMedia("virasty");
            if (site == null)
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://www.company.example") { UseShellExecute = true });
            }
            else
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://" + site) { UseShellExecute = true });

            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Dismisses the notification passed as the command parameter; anything that is not a
    /// NotificationModel, including null, removes nothing.
    /// </summary>
    private void checkNotif(object obj)
    {
        var notificationmodel = obj as NotificationModel;
        if(notificationmodel != null)
        { 
            NotificationModels.Remove(notificationmodel);
            // The saved list is rewritten from the collection, so the dismissed entry does not
            // come back on the next load from settings.
            settingsService.Current.Notifications = NotificationModels.ToList();
            settingsService.SaveAsync();
        }
        // Self-assignment only raises the change notice for NotificationModels.
        NotificationModels = NotificationModels;
    }

    private void checkAll(object obj)
    {
        // Clears every entry and saves an empty list; the stored state is left unchanged.
        NotificationModels.Clear();
        settingsService.Current.Notifications = NotificationModels.ToList();
        settingsService.SaveAsync();

        NotificationModels = NotificationModels;
    }

    /// <summary>
    /// Asks the server from state 0 and merges the answer into the current list instead of
    /// replacing it.
    /// </summary>
    private async void reloadAllMessages(object obj)
    {
        ServerNotification result = await radarRouting.GetNotifications(0);

        if (result != null && Convert.ToInt32(result.StatusCode) == 1)
        {
            foreach (var message in result.result.messages)
            {
                DateTime tryparseResult;
                var sucess = DateTime.TryParseExact(message.date, "yyyy/MM/dd HH:mm",
                                       CultureInfo.InvariantCulture, DateTimeStyles.None, out tryparseResult);
                // Messages already listed stay as they are; only the dismissed ones come back.
                if (sucess && !NotificationModels.Any(n => n.Title == message.title && n.Message == message.message && n.Date == tryparseResult))
                {
                    NotificationModel news = new NotificationModel();
                    news.Message = message.message;
                    news.Title = message.title;
                    news.Date = tryparseResult;
                    news.IsMessageOpen = false;
                    NotificationModels.Add(news);
                }
            }
            // As in getNotifications, the merged list and the returned state are both saved.
            settingsService.Current.Notifications = NotificationModels.ToList();
            settingsService.Current.NotificationsState = result.result.newState ;
            await settingsService.SaveAsync();
        }

        // The list is re-sorted newest first, even when the request failed.
        NotificationModels = new ObservableCollection<NotificationModel>(NotificationModels.OrderByDescending(n => n.Date));

    }
}
