/*
 * Keeps one persistent instance that spawns NotificationText prefabs under its own transform. Show
 * with an id returns the still-active notification for that id instead of spawning another, and
 * entries leave the table when the notification is clicked or finishes. Show without an id spawns
 * untracked notifications.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

public class Notification : MonoBehaviour
{
    private static Notification instance;

    [SerializeField]
    private NotificationText textPrefab;

    private void Awake()
    {
        // The first instance survives scene loads; later ones destroy themselves so the static
        // instance stays unique.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {

    }   

    private Dictionary<string, INotification> activeNotifications = new Dictionary<string, INotification>();

    public static INotification Show(string message, string id)
    {
        // A repeated id returns the existing notification and ignores the new message.
        if (instance.activeNotifications.ContainsKey(id))
        {
            return instance.activeNotifications[id];
        }

        var notification = Instantiate(instance.textPrefab, instance.transform);
        notification.Message = message;
        notification.Show();

        instance.activeNotifications[id] = notification;

        notification.OnClicked += () => instance.activeNotifications.Remove(id);
        notification.WaitForCompletionAsync().ContinueWith(() => instance.activeNotifications.Remove(id)).Forget(Debug.LogException);

        return notification;
    }

    public static INotification Show(string message)
    {
        var notification = Instantiate(instance.textPrefab, instance.transform);
        notification.Message = message;
        notification.Show();

        return notification;
    }
}
