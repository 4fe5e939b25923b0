// Stand-in for OneSignal push notifications (global namespace): permission starts undetermined; prompting grants it
// and subscribes this device under a stable id of the machine, raising the permission and subscription observers.
using System;
using PluginSupport;

public enum OSNotificationPermission
{
    NotDetermined,
    Denied,
    Authorized
}

public class OSPermissionState
{
    public OSNotificationPermission status;
}

public class OSSubscriptionState
{
    public bool subscribed;
    public string userId;
}

public class OSPermissionStateChanges
{
    public OSPermissionState from;
    public OSPermissionState to;
}

public class OSSubscriptionStateChanges
{
    public OSSubscriptionState from;
    public OSSubscriptionState to;
}

public class OSPermissionSubscriptionState
{
    public OSPermissionState permissionStatus;
    public OSSubscriptionState subscriptionStatus;
}

public static class OneSignal
{
    private static OSPermissionState _permission = new OSPermissionState { status = OSNotificationPermission.NotDetermined };
    private static OSSubscriptionState _subscription = new OSSubscriptionState();

    public static event Action<OSPermissionStateChanges> permissionObserver;
    public static event Action<OSSubscriptionStateChanges> subscriptionObserver;

    public static OSPermissionSubscriptionState GetPermissionSubscriptionState() =>
        new OSPermissionSubscriptionState { permissionStatus = _permission, subscriptionStatus = _subscription };

    public static void PromptForPushNotificationsWithUserResponse(Action<bool> callback)
    {
        // The answer comes a frame later with no prompt shown, whereas the real SDK waits for the
        // user's reply to the system dialog; the callback runs before the subscription observer
        // here.
        PluginLoop.Later(() =>
        {
            OSPermissionState oldPermission = _permission;
            _permission = new OSPermissionState { status = OSNotificationPermission.Authorized };
            if (oldPermission.status != _permission.status)
                permissionObserver?.Invoke(new OSPermissionStateChanges { from = oldPermission, to = _permission });
            callback?.Invoke(true);
            OSSubscriptionState oldSubscription = _subscription;
            _subscription = new OSSubscriptionState { subscribed = true, userId = LocalPlayer.DeviceId };
            if (!oldSubscription.subscribed)
                subscriptionObserver?.Invoke(new OSSubscriptionStateChanges { from = oldSubscription, to = _subscription });
        });
    }
}
