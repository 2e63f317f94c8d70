/*
 * Posts app messages as Android notifications: the constructor creates one channel under a fixed
 * id and keeps icon, color and title, and each Notify call builds a tap-dismissed notification on
 * that channel under a fresh id.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.App;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Zeigt Meldungen des Sync-Dienstes als Benachrichtigung an
    /// </summary>
    public class NotificationHelper
    {
        /// <summary>
        /// Shared by channel creation and every notification; on Android 8 and later a notification
        /// naming a channel that was never created is not shown.
        /// </summary>
        private const string ChannelId = "JASC";

        private Context context;
        private int SmallIcon;
        private int Color;
        private string Title;
        private int NotificationId;

        /// <summary>
        /// Legt den Benachrichtigungskanal an. LargeIcon bleibt ungenutzt, das kleine Symbol reicht.
        /// </summary>
        public NotificationHelper(Context context, int SmallIcon, int LargeIcon, int Color, string Title)
        {
            this.context = context;
            this.SmallIcon = SmallIcon;
            this.Color = Color;
            this.Title = Title;
            // Notify pre-increments, so the first message gets id 1 and the next 2; distinct ids
            // keep earlier messages instead of replacing them.
            NotificationId = 0;

            NotificationManager Manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Title is also the channel name shown in system settings; creating a channel whose id
            // already exists does not fail.
            Manager.CreateNotificationChannel(new NotificationChannel(ChannelId, Title, NotificationImportance.Default));
        }

        /// <summary>
        /// Zeigt den Text als neue Benachrichtigung
        /// </summary>
        public void Notify(string Text)
        {
            Notification Meldung = new NotificationCompat.Builder(context, ChannelId)
                .SetSmallIcon(SmallIcon)
                .SetContentTitle(Title)
                .SetContentText(Text)
                .SetColor(Color)
                .SetAutoCancel(true)
                .Build();

            NotificationManager Manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            Manager.Notify(++NotificationId, Meldung);
        }
    }
}
