/*
 * Keeps a semicolon-separated list of rates in saves and rebuilds one row per entry whenever the
 * list changes, raising OnTvasChange after each change. Rows hold their index, so valchange and
 * delete work on saves by position, and every change rebuilds the whole list.
 */
using System.Collections.Generic;
using UnityEngine;

public class tvaslist : MonoBehaviour
{
    public delegate void _OnTvasChange(string tvas);
    public event _OnTvasChange OnTvasChange;

    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;
    public string saves;
    public bool candelete;
    /// <summary>
    /// Replaces the entry at pos with v, so any ":" part of that entry is dropped. Example: saves
    /// "5.5;20" with valchange(1,"10") gives "5.5;10". A pos past the end is ignored, and an
    /// unchanged value neither rebuilds the list nor raises the event.
    /// </summary>
    public void valchange(int pos,string v)
    {
        string[] sa=saves.Split(';');
        if(sa.Length>pos)
        {
            List<string> res=new List<string>(sa);

            res[pos]=v;
            sa=res.ToArray();

            string d=string.Join(';',sa);

            if(saves!=d)
            {
                saves=d;
                publishtvas(saves);

                if(OnTvasChange!=null)
                    OnTvasChange(saves);
            }
        }
    }

    /// <summary>
    /// Appends a new entry "0", without a leading separator when the list is empty.
    /// </summary>
    public void onadd()
    {
        if(saves=="")
            saves="0";
        else
            saves+=";0";
        publishtvas(saves);

        if(OnTvasChange!=null)
            OnTvasChange(saves);
    }
    
    public void delete(int pos)
    {
        string[] sa=saves.Split(';');
        if(sa.Length>pos)
        {
            List<string> res=new List<string>(sa);
            res.RemoveAt(pos);

            sa=res.ToArray();

            saves=string.Join(';',sa);
            publishtvas(saves);

            if(OnTvasChange!=null)
                OnTvasChange(saves);
        }
    }

    /// <summary>
    /// Every old row is destroyed and the list is rebuilt. Each row shows the text before ":" of
    /// its entry, and candelete sets both whether the field can be edited and whether the delete
    /// button is shown.
    /// </summary>
    public void publishtvas(string s)
    {
        saves=s;

        //suppression des vieilles entrées
        for(int j=itemsparent.transform.childCount-1;j>=0;j--)
        {
            Destroy(itemsparent.transform.GetChild(j).gameObject);
        }
        
        if(s=="")
            return;
        
        string[] t=s.Split(';');

        //ajout des nouvelles
        for(int i=0;i<t.Length;i++)
        {
            GameObject gnew=Instantiate(itemmodel,itemsparent.transform);
            gnew.SetActive(true); //passive au départ

            tvaitemref itref=gnew.GetComponentInChildren<tvaitemref>(); 
            string[] z=t[i].Split(':');

            itref.pos=i;
            
            itref.ifatva.text=z[0];
            itref.ifatva.interactable=candelete;
            
            itref.deletebutton.SetActive(candelete);
        }


        // Content height is 40 units per entry.
        contentrc.sizeDelta=new Vector2(contentrc.sizeDelta.x,t.Length*40);
    }

    void Start()
    {
        
    }
    void Update()
    {
            
    }
}
