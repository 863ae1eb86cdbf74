using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;

/// <summary>
/// The planning: one text row per show in date order, "date - name - room - team" (empty parts
/// left out), where the team lists each member of show.peoples ("userid:mode:amount:function:ok")
/// as "first last (function)".
/// The rooms, shows and users must be loaded in cloud before refresh.
/// </summary>
public class theplaning : MonoBehaviour
{
    public pcloud cloud;

    public GameObject itemmodel; // inactive row model holding a TMP_Text
    public GameObject itemsparent;
    public RectTransform contentrc;

    public void refresh()
    {
        for (int a = itemsparent.transform.childCount - 1; a >= 0; a--)
        {
            Destroy(itemsparent.transform.GetChild(a).gameObject);
        }

        cloud.sortshowbydate();
        CultureInfo fr = new CultureInfo("fr-FR");
        for (int i = 0; i < cloud.p_shows.Count; i++)
        {
            pcloud.p_show sh = cloud.p_shows[i];
            string room = "";
            int rpos = cloud.getroomposfromid(sh.room);
            if (rpos >= 0)
                room = cloud.p_rooms[rpos].shortname;

            string team = "";
            string[] peoples = (sh.peoples == null ? "" : sh.peoples).Split(';');
            for (int j = 0; j < peoples.Length; j++)
            {
                string[] z = peoples[j].Split(':');
                int id = -1;
                if (!int.TryParse(z[0], out id))
                    continue;
                int upos = cloud.getuserposfromid(id);
                if (upos < 0)
                    continue;
                if (team != "")
                    team += ", ";
                team += cloud.p_users[upos].firstname + " " + cloud.p_users[upos].lastname;
                if (z.Length > 3 && z[3] != "")
                    team += " (" + z[3] + ")";
            }

            GameObject t = Instantiate(itemmodel, itemsparent.transform);
            t.SetActive(true);
            string line = sh.dt.ToString("dd/MM/yyyy HH:mm", fr) + " - " + sh.showname;
            if (room != "")
                line += " - " + room;
            if (team != "")
                line += " - " + team;
            t.GetComponentInChildren<TMP_Text>().text = line;
        }

        // 40 units per row, e.g. 12 shows give 480.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, cloud.p_shows.Count * 40);
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
