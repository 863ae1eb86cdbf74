/*
 * One row of the user list, showing a user's names and info and sending delete, clone and edit for
 * its index pos to mainpeople.
 */
using TMPro;
using UnityEngine;

public class userlistref : MonoBehaviour
{
    public TMP_Text firstname;
    public TMP_Text lastname;
    public TMP_Text infos;
    public int pos;
    public mainpeople mp;

    public void ondelete()
    {
        mp.delete(pos);
    }

    public void onclone()
    {
        mp.clone(pos);
    }
    public void onedit()
    {
        mp.edit(pos);
    }

    void Start()
    {
        
    }

    void Update()
    {
            
    }
}
