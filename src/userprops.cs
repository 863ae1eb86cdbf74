/*
 * Form for creating or editing a pcloud.p_user. OnEnable fills the fields from theuser and
 * decrypts its password; onok copies the fields back, encrypts the password, switches back to the
 * users panel and raises OnOk. Update resizes the canvas for the current orientation and shows the
 * OK and SMS buttons only when the needed fields are filled. sendsmsinvitation sends the login
 * details by SMS through cloud.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class userprops : MonoBehaviour
{
    public delegate void _OnOk();
    public event _OnOk OnOk;
    public delegate void _OnCancel();
    public event _OnCancel OnCancel;
                
    public pcloud.p_user theuser;
    public bool thisiscreation;
    public GameObject okbutton;
    public GameObject propsobj;
    public dlgbox dlg;
    public GameObject sendinvitationsmsbutton;
    public CanvasScaler cs;
    public thezoom tz;
    public Vector2 cse;

    void Start()
    {
        // Only the first value; Update overwrites cse every frame.
        cse.x=cs.referenceResolution.x;
        cse.y=cs.referenceResolution.y;
    }

    public void onerrorsendsms(string s)
    {
        cloud.OnError-=onerrorsendsms;
        cloud.OnSuccess-=onsuccesssendsms;
                
        dlg.errbox("Echec");
    }
    public void onsuccesssendsms(string s)
    {
        cloud.OnError-=onerrorsendsms;
        cloud.OnSuccess-=onsuccesssendsms;
                
        dlg.okbox("SMS posté");
    }

    public void sendsmsinvitation()
    {
        // Handlers are attached before the call and removed at once if sendsms returns a negative
        // value, so they are not left attached to the shared events.
        cloud.OnError+=onerrorsendsms;
        cloud.OnSuccess+=onsuccesssendsms;
        if(cloud.sendsms(login.loginid,phone.text,"Bonjour "+firstname.text+"\nMerci de ne pas répondre à ce message.\nVoici vos informations de connexion à Paradise\nIdentifiant:\n"+email.text+"\nMot de passe:\n"+pw.text,login.loginowner)<0)
        {
            cloud.OnError-=onerrorsendsms;
            cloud.OnSuccess-=onsuccesssendsms;
        }
    }

    void Update()
    {
        if((Screen.orientation==ScreenOrientation.Portrait)||(Screen.orientation==ScreenOrientation.PortraitUpsideDown))
        {
            Vector2 S=tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            
            cse=new Vector2(S.x,S.y);
            cs.referenceResolution=new Vector2(cse.x,cse.y);
        }
        else
        {
            // In landscape, cse keeps half the canvas width, but the reference resolution gets
            // back the full width. Example: extents 1920x1080 give cse 960x1080 and a reference of
            // 1920x1080.
            Vector2 S=tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            
            cse=new Vector2(S.x/2,S.y); //window demi écran seulement
            cs.referenceResolution=new Vector2(cse.x*2,cse.y);
        }

        // Needs at least 10 phone characters and an email with "@" after its first character.
        sendinvitationsmsbutton.SetActive((phone.text.Length>=10) && (email.text.Length>0) && (email.text.IndexOf('@')>0));
        utility.managetab(propsobj);
        // OK requires first name, last name and password; email, phone and address may stay empty.
        okbutton.SetActive((firstname.text.Length>0)&&(lastname.text.Length>0)&&(pw.text.Length>0));
    }

    public void onok()
    {
        //validation form
        //et stockage dans la classe theuser
        theuser.firstname=firstname.text;
        theuser.lastname=lastname.text;
        theuser.email=email.text;
        theuser.phone=phone.text;
        theuser.postaladd=postaladdr.text;
        theuser.status=status.getui();

        // The password is stored encrypted in theuser; OnEnable decrypts it to show it.
        string pwencrypted="";
        cloud.CryptString(pw.text,ref pwencrypted);
        theuser.pw=pwencrypted;

        userprop.SetActive(false);
        users.SetActive(true);

        if(OnOk!=null)
            OnOk();
    }
    public void oncancel()
    {
        users.SetActive(true);
        userprop.SetActive(false);

        if(OnCancel!=null)
            OnCancel();
    }

    public GameObject userprop;
    public GameObject users;

    public pcloud cloud;

    public InputField lastname;
    public InputField firstname;
    public InputField email;
    public InputField phone;
    public InputField postaladdr;
    public InputField pw;
    public status status;

    /// <summary>
    /// Runs each time the panel is shown, so theuser must be set before the panel is activated.
    /// </summary>
    private void OnEnable()
    {
        firstname.text=theuser.firstname;
        lastname.text=theuser.lastname;
        email.text=theuser.email;
        phone.text=theuser.phone;
        postaladdr.text=theuser.postaladd;
        string decrypted="";
        pcloud.DecryptString(theuser.pw,ref decrypted);
        pw.text=decrypted;

        status.refresh(theuser.status);
    }
}
