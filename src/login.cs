/*
 * Runs the login screen. It sends an id and password through pcloud, then either shows an error
 * panel or stores the account data in static fields and loads scene 1. onlogin subscribes both
 * reply handlers before the request and each handler removes both, so one attempt holds one pair.
 * Start sets the server dropdown from the current endpoint, may skip the form entirely, and
 * refills remembered credentials.
 */
using AwesomeCharts; using System; using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.UI; using System.Linq; using System.Text; using System.Globalization; using UnityEngine.Networking; using UI.Dates; using System.Security.Cryptography; using System.Security.Cryptography.X509Certificates; using System.Net; using System.Net.Sockets; using QRCoder; using TMPro; using UnityEngine.SceneManagement;

public class login : MonoBehaviour
{
    public Button loginbutton;
    public Toggle remembermetoggle;
    public InputField id;
    public InputField password;
    public GameObject badcredential;
    public GameObject badconnection;
    public GameObject waitpanel;
    public pcloud cloud;

    /// <summary>
    /// Statics keep their values across scene loads, so they stay set after onloginsuccess loads
    /// scene 1.
    /// </summary>
    public static int loginid = -1;
    public static string loginemail = "";
    public static int loginowner = -1;
    public static DateTime logineoudate = DateTime.MinValue;
    public static string loginstatus;
    public static string loginfullname;
    public static DateTime creationdate;
    public static DateTime lastlogindate;
    public static DateTime eoudate;
    public static string[] owners;
    public static string[] rooms;
    public static string[] companies;
    /// <summary>
    /// When true, Start skips the form, sets loginid and loginowner to 1 and loads scene 6.
    /// </summary>
    public static bool statdisplay = false;

    public TMP_Dropdown servermodedd; // dropdown to select which server to connect to

    public void onvisiblepassword()
    {
        if (password.inputType == InputField.InputType.Password)
        {
            password.inputType = InputField.InputType.Standard;
            string pw = password.text;
            // Clearing and resetting the text makes the field show it under the new input type;
            // the typed password is kept.
            password.text = "";
            password.text = pw;
        }
        else
        {
            password.inputType = InputField.InputType.Password;
            string pw = password.text;
            password.text = "";
            password.text = pw;
        }
    }
    public void onloginerror(string s)
    {
        Debug.LogError("onloginerror:" + s);
        cloud.OnError -= onloginerror;
        cloud.OnSuccess -= onloginsuccess;
        // Only the reply "err" counts as a connection failure; any other text is shown as bad
        // credentials.
        if (s == "err")
        {
            badconnection.SetActive(true);
        }
        else
        {
            badcredential.SetActive(true);
        }
        waitpanel.SetActive(false);
    }
    public void onloginsuccess(string s)
    {
        cloud.OnError -= onloginerror;
        cloud.OnSuccess -= onloginsuccess;

        string[] s1 = s.Split("\u0001", StringSplitOptions.None);
        if (s1.Length >= 9)
        {
            // On a failed parse TryParse sets the default, so loginid becomes 0 rather than -1.
            int.TryParse(s1[0], out loginid);
            loginstatus = s1[1];
            DateTime.TryParse(s1[2], out creationdate);
            DateTime.TryParse(s1[3], out lastlogindate);
            DateTime.TryParse(s1[4], out eoudate);
            companies = s1[5].Split(';');
            owners = s1[6].Split(';');
            rooms = s1[7].Split(';');
            int.TryParse(s1[8], out loginowner);
            loginemail = id.text;
        }
        if (remembermetoggle.isOn)
        {
            PlayerPrefs.SetString("loginid", id.text);
            string ss = "";
            // PlayerPrefs receives the encrypted form of the password, which Start decrypts.
            cloud.CryptString(password.text, ref ss, 0);
            PlayerPrefs.SetString("loginpw", ss);
            PlayerPrefs.SetInt("loginremember", 1);
        }
        else
        {
            PlayerPrefs.SetString("loginid", "");
            PlayerPrefs.SetString("loginpw", "");
            PlayerPrefs.SetInt("loginremember", 0);
        }
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
    }
    public void onlogin()
    {
        // Both fields must have text, so pressing Return on an empty form does nothing.
        if (id.text.Length > 0 && password.text.Length > 0)
        {
            cloud.OnError += onloginerror;
            cloud.OnSuccess += onloginsuccess;
            // A negative result means no reply events are expected here, so the handlers are
            // removed at once, and the wait panel is shown only for a request sent.
            if (cloud.logmein(id.text, password.text) < 0)
            {
                cloud.OnError -= onloginerror;
                cloud.OnSuccess -= onloginsuccess;
            }
            else
                waitpanel.SetActive(true);
        }
    }

    public void onidchange()
    {
        // The login button and remember toggle show only when both fields have text, and any edit
        // hides the last error.
        loginbutton.gameObject.SetActive(id.text.Length > 0 && password.text.Length > 0);
        remembermetoggle.gameObject.SetActive(id.text.Length > 0 && password.text.Length > 0);
        badcredential.SetActive(false);
        badconnection.SetActive(false);
    }
    public void onpasswordchange()
    {
        loginbutton.gameObject.SetActive(id.text.Length > 0 && password.text.Length > 0);
        remembermetoggle.gameObject.SetActive(id.text.Length > 0 && password.text.Length > 0);
        badcredential.SetActive(false);
        badconnection.SetActive(false);
    }
    void Start()
    {
        // The dropdown shows 0 when the endpoint equals the one set in case 0 of
        // onserverconnectionchange, and 1 otherwise.
        if (pcloud.endpoint == "https://www.reservations.example/p_/_pxyz2.php")
        {
            servermodedd.value = 0;
        }
        else
        {
            servermodedd.value = 1;
        }
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        if (statdisplay)
        {

            loginid = 1;
            loginowner = 1;
            UnityEngine.SceneManagement.SceneManager.LoadScene(6);
            return;
        }
        else
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(5, LoadSceneMode.Additive);
        }
        if (PlayerPrefs.GetInt("loginremember") == 1)
        {
            remembermetoggle.isOn = true;
            string ss = PlayerPrefs.GetString("loginpw");
            string ss1 = "";
            // The fields are filled only when decryption succeeds; otherwise the form stays empty
            // with the toggle still on.
            if (pcloud.DecryptString(ss, ref ss1))
            {
                password.text = ss1;
                id.text = PlayerPrefs.GetString("loginid");
            }
        }
        else
        {
            remembermetoggle.isOn = false;
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // Tab moves focus between the two fields in either direction; with neither focused it
            // does nothing.
            if (id.isFocused)
            {
                password.Select();
            }
            else
            {
                if (password.isFocused)
                {
                    id.Select();
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            onlogin();
        }
    }

    public void onserverconnectionchange()
    {
        // Dropdown values other than 0 and 1 change nothing.
        switch (servermodedd.value)
        {
            case 0:
                pcloud.endpoint = "https://www.reservations.example/p_/_pxyz2.php";
                // Objects tagged ddol are destroyed only when switching to this endpoint.
                foreach(GameObject g in GameObject.FindGameObjectsWithTag("ddol"))
                {
                    Destroy(g);
                }
                break;
            case 1:
                // to debug offline
                pcloud.endpoint = PlayerPrefs.GetString("debugendpoint", "http://192.168.1.111/p_/_pxyz2.php");
                // Scene 10 is added on top of this one; the endpoint above falls back to the coded
                // default when PlayerPrefs has no debugendpoint key.
                UnityEngine.SceneManagement.SceneManager.LoadScene(10, LoadSceneMode.Additive);
                break;

        }
    }
}
