/*
 * Shows the application's product name and version in this object's Text.
 */
using UnityEngine;

public class updateversion : MonoBehaviour
{
    void Start()
    {
        gameObject.GetComponent<UnityEngine.UI.Text>().text=Application.productName+" "+Application.version;
    }

    void Update()
    {
            
    }
}
