using UnityEngine;
using UnityEngine.UI;

public class utility : MonoBehaviour
{
    void Start()
    {
        
    }

    /// <summary>
    /// On a Tab press, moves focus from the focused InputField to the next one in child order under
    /// container, wrapping from the last to the first. Example: with three fields and the focus on
    /// the third, the first one gets selected.
    /// </summary>
    public static void managetab(GameObject container)
    {
        if(Input.GetKeyDown(KeyCode.Tab))
        {
            InputField[] ifls=container.GetComponentsInChildren<InputField>();
            for(int i=0;i<ifls.Length;i++)
            { 
                if(ifls[i].isFocused)
                { 
                    if(i==ifls.Length-1)
                    {
                        ifls[0].Select();
                    }
                    else
                    {
                        ifls[i+1].Select();
                    }
                }    
            }
        }
    }

    void Update()
    {
            
    }
}
