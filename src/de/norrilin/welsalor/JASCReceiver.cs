/*
 * Responds to the boot-completed broadcast by opening MainActivityAfterReboot; broadcasts with any
 * other action are ignored.
 */
using Android.App;
using Android.Content;

namespace de.norrilin.welsalor
{
    /// <summary>
    /// Startet nach dem Neustart des Telefons MainActivityAfterReboot, die den WorkManager einplant
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class JASCReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == Intent.ActionBootCompleted)
            {
                Intent Start = new Intent(context, typeof(MainActivityAfterReboot));
                // A receiver's context is no activity, so Android refuses to start an activity
                // from it without the new-task flag.
                Start.AddFlags(ActivityFlags.NewTask);
                context.StartActivity(Start);
            }
        }
    }
}
