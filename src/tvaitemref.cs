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
        string d=ifatva.text;

        tl.valchange(pos,d);
    }

    void Start()
    {
        
    }

    void Update()
    {
            
    }
}
