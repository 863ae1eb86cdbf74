using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The quantities of a reservation: one reseveitemref row per price of the show of
/// rp.thereserve, whose type is the price index. The types string is "priceindex:number" for each
/// price with a number above 0, joined by ';'.
/// </summary>
public class reserveitemslist : MonoBehaviour
{
    public pcloud cloud;
    public reserveprops rp;
    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;
    public bool thiscreation;

    // Destroyed rows stay children until the end of the frame, so the rows are read from here.
    List<reseveitemref> rows = new List<reseveitemref>();
    string loaded = "";

    public void refresh()
    {
        for (int i = 0; i < rows.Count; i++)
        {
            Destroy(rows[i].gameObject);
        }
        rows.Clear();

        int spos = cloud.getshowposfromid(rp.thereserve.showid);
        string prices = spos >= 0 ? cloud.p_shows[spos].prices : "";
        string[] t = (prices == null || prices == "") ? new string[0] : prices.Split(';');
        for (int i = 0; i < t.Length; i++)
        {
            string[] z = t[i].Split(':');
            double price = 0;
            if (z.Length > 1)
                double.TryParse(z[1].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out price);

            GameObject g = Instantiate(itemmodel, itemsparent.transform);
            g.SetActive(true);
            reseveitemref r = g.GetComponentInChildren<reseveitemref>();
            r.type = i;
            r.price = price;
            r.name.text = z[0] + " " + price.ToString() + "€";
            r.ifnumber.text = "0";
            r.total.text = "0€";
            rows.Add(r);
        }
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, t.Length * 40);
    }

    /// <summary>
    /// "1:2;0:1" puts 1 in the row of price 0 and 2 in the row of price 1; the others get 0.
    /// </summary>
    public void settypes(string s)
    {
        for (int i = 0; i < rows.Count; i++)
        {
            rows[i].ifnumber.text = "0";
        }
        string[] t = (s == null || s == "") ? new string[0] : s.Split(';');
        for (int i = 0; i < t.Length; i++)
        {
            string[] z = t[i].Split(':');
            int type = -1;
            if (z.Length < 2 || !int.TryParse(z[0], out type))
                continue;
            for (int j = 0; j < rows.Count; j++)
            {
                if (rows[j].type == type)
                    rows[j].ifnumber.text = z[1];
            }
        }
        // Kept in the form gettypes gives, so getprinted only sees changes made in the form.
        loaded = gettypes();
    }

    public string gettypes()
    {
        string ret = "";
        for (int i = 0; i < rows.Count; i++)
        {
            uint num = 0;
            uint.TryParse(rows[i].ifnumber.text, out num);
            if (num > 0)
            {
                if (ret != "")
                    ret += ";";
                ret += rows[i].type.ToString() + ":" + num.ToString();
            }
        }
        return ret;
    }

    /// <summary>
    /// A changed content has to be paid again, so it is no longer printed.
    /// </summary>
    public string getprinted()
    {
        if (thiscreation || gettypes() != loaded)
            return "";
        return rp.thereserve.printed;
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
