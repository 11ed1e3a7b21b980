using UnityEngine;

/// <summary>
/// Shows the game's named notifications to the player.
/// </summary>
public class NotificationManager : MonoBehaviour
{
    public string CurrentNotification { get; private set; }

    public void OpenNotification(string notificationName)
    {
        CurrentNotification = notificationName;
        Debug.Log("[NotificationManager] Open " + notificationName);
    }
}
