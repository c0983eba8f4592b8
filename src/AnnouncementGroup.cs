/*
 * Asset holding announcement categories that a subregion can supply in place of the controller's
 * defaults.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "White Knuckle/Announcements/Announcement Group", fileName = "New Announcement Group")]
public class AnnouncementGroup : ScriptableObject
{
    public List<AnnouncementController.AnnouncementCategory> announcements;

}
