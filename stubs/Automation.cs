// Stand-in for the screen reader's notification API of Windows Forms
// (AccessibleObject.RaiseAutomationNotification and System.Windows.Forms.Automation), which Mono's
// System.Windows.Forms lacks. It is compiled into the program only when building on Mono. Instead
// of reaching a screen reader, each announced text is written as one line to standard output.
namespace System.Windows.Forms.Automation
{
    internal enum AutomationNotificationKind { ActionCompleted }

    internal enum AutomationNotificationProcessing { ImportantMostRecent }
}

namespace System.Windows.Forms
{
    internal static class AutomationNotificationStandIn
    {
        internal static bool RaiseAutomationNotification(this AccessibleObject accessibleObject,
            Automation.AutomationNotificationKind notificationKind,
            Automation.AutomationNotificationProcessing notificationProcessing, string notificationText)
        {
            Console.WriteLine(notificationText);
            return true;
        }
    }
}
