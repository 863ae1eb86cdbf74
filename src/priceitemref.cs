using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One price row of priceslist: name, price and the index of its tva rate.
/// </summary>
public class priceitemref : MonoBehaviour
{
    public int pos; // index of the entry in the prices string
    public InputField ifname;
    public InputField ifprice;
    public Dropdown ddtva;
    public GameObject deletebutton;
    public priceslist pl;

    public void ondelete()
    {
        pl.delete(pos);
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
