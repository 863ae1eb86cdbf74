/*
 * Handles one item row: a quantity field with step buttons, capped at maxnumber, and a line total
 * of price times quantity. Its ifnumber text and price are read directly by the form totals.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class reseveitemref : MonoBehaviour
{
    public uint maxnumber = 99;

    public InputField ifnumber;
    public TMP_Text name;
    public TMP_Text total;
    public Image background;
    public double price;
    public int type;
    public void oninc()
    {
        uint num = 0;
        uint.TryParse(ifnumber.text, out num);
        // Stepping up stops at maxnumber minus one (98), but typed input can still reach
        // maxnumber.
        if (num + 1 < maxnumber)
        {
            num++;
            ifnumber.text = num.ToString();
        }
    }
    public void ondec()
    {
        uint num = 0;
        uint.TryParse(ifnumber.text, out num);
        if (num > 0)
        {
            num--;
            ifnumber.text = num.ToString();
        }
    }
    public void onnumberchange()
    {
        uint num = 0;
        uint.TryParse(ifnumber.text, out num);
        // Input above maxnumber is replaced by maxnumber, and that change computes the total.
        if (num > maxnumber)
        {
            ifnumber.text = maxnumber.ToString();
        }
        else
        {
            // For example, price 3.5 and quantity 2 show "7€".
            total.text = (price * num).ToString() + "€";
        }
    }
    void Start()
    {
        // This resets maxnumber to 99 at start, replacing any value set in the Inspector.
        maxnumber = 99;
    }
    void Update()
    {
        
    }
}
