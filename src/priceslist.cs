using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Edits the prices of a show, one string of "name:price:tvaindex" entries joined by ';', one row
/// per entry; the tva dropdown of each row offers the rates of the tva string ("5.5;20").
/// While candelete is false (a reservation is paid) only the names can be changed.
/// </summary>
public class priceslist : MonoBehaviour
{
    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;
    public bool candelete;
    string saves = "";
    string tvas = "";
    // Destroyed rows stay children until the end of the frame, so the rows are read from here.
    List<priceitemref> rows = new List<priceitemref>();

    /// <summary>
    /// Reads the rows as typed, e.g. "Plein tarif:15:1;Réduit:10:0".
    /// </summary>
    public string getuis()
    {
        string ret = "";
        for (int i = 0; i < rows.Count; i++)
        {
            if (i > 0)
                ret += ";";
            ret += rows[i].ifname.text + ":" + rows[i].ifprice.text + ":" + rows[i].ddtva.value.ToString();
        }
        return ret;
    }

    /// <summary>
    /// Appends an entry with an empty name, price 0 and the first rate, keeping what was typed.
    /// </summary>
    public void onadd()
    {
        saves = getuis();
        if (saves == "")
            saves = ":0:0";
        else
            saves += ";:0:0";
        publishprices(saves, tvas);
    }

    public void delete(int pos)
    {
        saves = getuis();
        List<string> l = new List<string>(saves.Split(';'));
        if (l.Count > pos)
        {
            l.RemoveAt(pos);
            saves = string.Join(';', l.ToArray());
            publishprices(saves, tvas);
        }
    }

    public void publishprices(string prices, string tvas)
    {
        saves = prices == null ? "" : prices;
        this.tvas = tvas == null ? "" : tvas;

        //suppression des vieilles entrées
        for (int j = itemsparent.transform.childCount - 1; j >= 0; j--)
        {
            Destroy(itemsparent.transform.GetChild(j).gameObject);
        }
        rows.Clear();

        if (saves == "")
            return;

        string[] rates = this.tvas == "" ? new string[0] : this.tvas.Split(';');
        string[] t = saves.Split(';');
        for (int i = 0; i < t.Length; i++)
        {
            GameObject gnew = Instantiate(itemmodel, itemsparent.transform);
            gnew.SetActive(true);

            priceitemref itref = gnew.GetComponentInChildren<priceitemref>();
            string[] z = t[i].Split(':');
            itref.pos = i;
            itref.pl = this;
            itref.ifname.text = z[0];
            itref.ifprice.text = z.Length > 1 ? z[1] : "0";

            itref.ddtva.options = new List<Dropdown.OptionData>();
            for (int k = 0; k < rates.Length; k++)
            {
                itref.ddtva.options.Add(new Dropdown.OptionData(rates[k]));
            }
            // A rate index past the end of the tva list (a rate was deleted) falls back to the last rate.
            int v = 0;
            if (z.Length > 2)
                int.TryParse(z[2], out v);
            if (v >= rates.Length)
                v = rates.Length - 1;
            if (v < 0)
                v = 0;
            itref.ddtva.value = v;
            if (itref.ddtva.captionText != null)
                itref.ddtva.captionText.text = rates.Length > 0 ? rates[v] : "";

            itref.ifprice.interactable = candelete;
            itref.ddtva.interactable = candelete;
            itref.deletebutton.SetActive(candelete);
            rows.Add(itref);
        }

        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, t.Length * 40);
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
