/*
 * Loads shows, then rooms, then users from pcloud as a chain: each success handler parses its
 * reply and starts the next request, and the last one asks plan to rebuild. An error at any step
 * detaches that step's handlers and ends the chain, leaving the calendar as it was. Update also
 * resizes the canvas reference resolution for the current orientation every frame and runs frame
 * countdowns for reloading and filling the calendar.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class mainplanning : MonoBehaviour
{
	/// <summary>
	/// Frame countdown set to 1 once users are parsed, so plan.refresh runs in the next Update
	/// rather than inside the reply handler.
	/// </summary>
	int pleasefillcalendar;
	public pcloud cloud;

	public theplaning plan;
	public Vector2 cse;

	/// <summary>
	/// Static, so other code can request a reload: a value of N triggers refresh on the Nth
	/// following Update. For example, 2 reloads on the second frame.
	/// </summary>
	public static int pleaserefresh;

	public CanvasScaler cs;

	public thezoom tz;
	
	// Start is called once before the first execution of Update after the MonoBehaviour is created
	void Start()
	{
		// Seeds cse from the canvas reference resolution before Update starts overwriting it.
		cse.x=cs.referenceResolution.x;
		cse.y=cs.referenceResolution.y;
		refresh ();
	}

	// Update is called once per frame
	void Update()
	{

		if(UnityEngine.Screen.orientation==ScreenOrientation.Portrait || UnityEngine.Screen.orientation==ScreenOrientation.PortraitUpsideDown){
			Vector2 extents=tz.getcanvasxetents (cs.gameObject.GetComponent<Canvas> ());
			cse=new Vector2 (extents.x,extents.y);
			cs.referenceResolution=new Vector2(cse.x,cse.y);
		}
		else{
			Vector2 extents=tz.getcanvasxetents (cs.gameObject.GetComponent<Canvas> ());
			// In landscape, cse takes half the canvas width, and the reference resolution becomes
			// the full width by a fixed height of 600. Extents of 1600×900 give a cse of (800,
			// 900) and a reference of 1600×600.
			cse=new Vector2 (extents.x/2,extents.y);
			cs.referenceResolution=new Vector2(cse.x*2,600);
		}

		if (pleaserefresh > 0) {
			if (--pleaserefresh == 0) {
				refresh ();
			}
		}

		if (pleasefillcalendar > 0) {
			if (--pleasefillcalendar == 0) {
				plan.refresh();
			}
		}
	}

	public void ongetshowsuccess(string s) {
        cloud.OnSuccess -= ongetshowsuccess;
        cloud.OnError -= ongetshowerror;

        cloud.parseshows(s);

		cloud.OnSuccess+=ongetroomssuccess;
        cloud.OnError+=ongetroomserror;

		if (cloud.getrooms (login.loginowner,false) < 0) {
            cloud.OnSuccess -= ongetroomssuccess;
            cloud.OnError -= ongetroomserror;
		}
	}

	public void ongetshowerror(string s) {
        cloud.OnSuccess -= ongetshowsuccess;
        cloud.OnError -= ongetshowerror;
	}

    public void ongetroomssuccess(string s) {
        cloud.parserooms(s);

        cloud.OnSuccess -= ongetroomssuccess;
        cloud.OnError -= ongetroomserror;

        cloud.OnSuccess+=ongetuserssuccess;
        cloud.OnError+=ongetusererror;

        if (cloud.getusers () < 0) {
			cloud.OnSuccess -= ongetuserssuccess;
			cloud.OnError -= ongetusererror;
		}
	}

	public void ongetusererror(string s) {
		cloud.OnSuccess -= ongetuserssuccess;
		cloud.OnError -= ongetusererror;
	}

	public void ongetuserssuccess(string s) {
        
		cloud.parseusers (s);

		cloud.OnSuccess -= ongetuserssuccess;
		cloud.OnError -= ongetusererror;
        
        pleasefillcalendar = 1;
	}

    public void ongetroomserror(string s) {
        cloud.OnSuccess -= ongetroomssuccess;
        cloud.OnError -= ongetroomserror;

    }

    void refresh() {
		cloud.OnSuccess += ongetshowsuccess;
        cloud.OnError += ongetshowerror;

		if (cloud.getshows (login.loginowner,false) < 0) {
            cloud.OnSuccess -= ongetshowsuccess;
            cloud.OnError -= ongetshowerror;
		}
	}

    public void onback() {
        SceneManager.LoadScene(1);
    }

}
