/*
 * One row of the VAT-rate list, which sends edits and deletes for its index pos back to the owning
 * tvaslist.
 */
using UnityEngine;
using UnityEngine.UI;

public class tvaitemref : MonoBehaviour
{
    public int pos;
    public InputField ifatva;
    public GameObject deletebutton;
    public void ondelete()
    {
        tl.delete(pos);
    }

    public tvaslist tl;

    public void onvalchange()
    {
        tl.valchange(pos,ifatva.text);
    }

    void Start()
    {
        
    }

    void Update()
    {
            
    }
}
