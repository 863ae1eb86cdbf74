/*
 * Checks stored data fetched through the pcloud component and writes progress and results into a
 * text field. The process coroutine first loads rooms, then shows, and then runs the check picked
 * in the dropdown: either it compares transaction journal hashes or it looks for duplicate
 * reservations. Each request uses a success handler and an error handler. Whichever one fires
 * detaches both from the shared cloud events, parses the response into cloud's lists on success,
 * and sets an int flag that the coroutine polls. doit and stop swap the two buttons and set
 * pleasestop, which the coroutine reads only at certain points.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using UnityEngine.SceneManagement;
using QRCoder;
using System.Linq;
using System.Globalization;

public class tools : MonoBehaviour
{
    public TMP_InputField results;
    public GameObject doitbutton;
    public GameObject stopbutton;
    /// <summary>
    /// Set by stop and read by process only while waiting for transactions or reservations, and
    /// once per reservation during the duplicate scan; the room and show loads do not look at it.
    /// </summary>
    bool pleasestop;
    public TMP_Dropdown type;
    public pcloud cloud;

    void Start()
    {
        
    }

    void Update()
    {
            
    }

    /// <summary>
    /// Clears the stop flag before starting, so a stop from a previous run cannot abort the new
    /// one, and hides the start button while the run is in progress.
    /// </summary>
    public void doit()
    {
        pleasestop = false;
        doitbutton.SetActive(false);
        stopbutton.SetActive(true);
        StartCoroutine(process());
    }

    /// <summary>
    /// Only requests a stop: the coroutine notices the flag at its next check and then brings back
    /// the start button itself.
    /// </summary>
    public void stop()
    {
        stopbutton.SetActive(false);
        pleasestop = true;
        results.text+="\nArrêt demandé...";
    }

    public void onback()
    {
        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// Request state shared with process: 0 while the request is pending, 1 once the response is
    /// parsed, -1 on error. getrok, getroomsok and getshowok follow the same rule.
    /// </summary>
    int gettok;
    /// <summary>
    /// Unsubscribes itself and its error partner first, so that later responses on the same cloud
    /// events, meant for other requests, do not reach it.
    /// </summary>
    public void ongtook(string s)
    {
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
                                                
        // Parsing happens before the flag is set, so cloud.p_journaux is already filled when the
        // coroutine wakes up.
        cloud.parsejournaux(s);

        gettok=1;
    }
    public void ongtoerr(string s)
    {
        Debug.LogError("ongtoerr:"+s);
        cloud.OnSuccess -= ongtook;
        cloud.OnError -= ongtoerr;
                
        gettok=-1;
    }
    
    int getrok;
    public void ongrok(string s)
    {
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;
                                                
        cloud.parsereserves(s);

        getrok=1;
    }
    public void ongrerr(string s)
    {
        Debug.LogError("ongrerr:"+s);
        cloud.OnSuccess -= ongrok;
        cloud.OnError -= ongrerr;

        getrok=-1;
    }

    int getroomsok;
    public void ongrook(string s)
    {
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;
                                                
        cloud.parserooms(s);

        getroomsok=1;
    }
    public void ongroerr(string s)
    {
        Debug.LogError("ongroerr:"+s);
        cloud.OnSuccess -= ongrook;
        cloud.OnError -= ongroerr;

        getroomsok=-1;
    }

    int getshowok;
    public void ongsok(string s)
    {
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;
                                                
        cloud.parseshows(s);
        cloud.sortshowbydate();

        getshowok=1;
    }
    public void ongserr(string s)
    {
        Debug.LogError("ongserr:"+s);
        cloud.OnSuccess -= ongsok;
        cloud.OnError -= ongserr;

        getshowok=-1;
    }

    IEnumerator process()
    {
        results.text="En cours...";

        //on charge les salles pour pouvoir les afficher
        cloud.OnSuccess+=ongrook;
        cloud.OnError+=ongroerr;

        // The flag is reset before the request so that a 1 or -1 left over from an earlier run is
        // not taken as this request's answer.
        getroomsok=0;
        // WaitUntil runs the lambda every frame, so getrooms is called again each frame until it
        // returns a non-negative value. The second wait then polls the flag set by ongrook or
        // ongroerr.
        yield return new WaitUntil(()=>cloud.getrooms(login.loginowner)>=0);
        yield return new WaitUntil(()=>getroomsok!=0);

        // On error the buttons are restored and the coroutine ends, so shows are never requested.
        if(getroomsok<0)
        {
            results.text="Erreur à la récupération de la liste des salles";
            Debug.LogError("Erreur à la récupération de la liste des salles");
            doitbutton.SetActive(true);
            stopbutton.SetActive(false);
            yield break;
        }

        cloud.OnSuccess+=ongsok;
        cloud.OnError+=ongserr;

        getshowok=0;
        yield return new WaitUntil(()=>cloud.getshows(login.loginowner)>=0);
        yield return new WaitUntil(()=>getshowok!=0);

        if(getshowok<0)
        {
            results.text="Erreur à la récupération de la liste des spectacles";
            Debug.LogError("Erreur à la récupération de la liste des spectacles");
            doitbutton.SetActive(true);
            stopbutton.SetActive(false);
            yield break;
        }

        // Value 0 is the journal check and 1 is the duplicate check; any other value skips both
        // and goes straight to the final message.
        switch(type.value)
        {
            case 0: //intégrité des transactions
            results.text+="\nVérification du journal des transactions...";

            cloud.OnSuccess+=ongtook;
            cloud.OnError+=ongtoerr;

            gettok=0;
            yield return new WaitUntil(()=>cloud.gettransactions(login.loginowner)>=0);
            yield return new WaitUntil(()=>(gettok!=0)||(pleasestop));

            if(pleasestop)
            {
                results.text="<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                results.text+="\n<color=#ff0000ff>Terminé</color>";
                doitbutton.SetActive(true);
                stopbutton.SetActive(false);

                yield break;
            }

            if(gettok<0)
            {
                results.text="<color=#ff0000ff>Erreur à la récupération de la liste des transactions</color>";
                Debug.LogError("Erreur à la récupération de la liste des transactions");
                results.text+="\n<color=#ff0000ff>Terminé avec erreur</color>";
                doitbutton.SetActive(true);
                stopbutton.SetActive(false);

                yield break;
            }

            // c counts entries whose two computed hashes both match the stored ones. The loop
            // starts at 1, so the first entry is never checked and the totals use Count-1.
            // Example: with 5 entries of which 3 match, the output is 4 analysed, 1 corrupt,
            // followed by the failure message.
            int c=0;
            for(int i=1;i<cloud.p_journaux.Count;i++)
            {
                if((cloud.p_journaux[i].computedmd5==cloud.p_journaux[i].md5)&&
                    (cloud.p_journaux[i].computedmd5bis==cloud.p_journaux[i].md5bis))
                    c++;
            }

            results.text+="\n"+(cloud.p_journaux.Count-1).ToString()+" élément analysés, "+(cloud.p_journaux.Count-1-c).ToString()+" éléments corrompus";

            // Success only when every checked entry matched.
            if(c==cloud.p_journaux.Count-1)
            {
                results.text+="\n<color=#008000ff>Vérification réalisée avec succès, intégrité de la liste des transactions confirmée</color>";
            }
            else
            {
                results.text+="\n<color=#800000ff>Echec de la vérification, liste des transactions corrompue</color>";
            }

            break;

            case 1:
            results.text+="\nVérification des doublons dans les réservations...";

            cloud.OnSuccess+=ongrok;
            cloud.OnError+=ongrerr;

            getrok=0;
            yield return new WaitUntil(()=>cloud.getreserves2("true",login.loginowner)>=0);
            yield return new WaitUntil(()=>(getrok!=0)||(pleasestop));
            
            if(pleasestop)
            {
                results.text="<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                results.text+="\n<color=#ff0000ff>Terminé</color>";
                doitbutton.SetActive(true);
                stopbutton.SetActive(false);

                yield break;
            }

            if(getrok<0)
            {
                results.text="<color=#ff0000ff>Erreur à la récupération de la liste des réservations</color>";
                Debug.LogError("Erreur à la récupération de la liste des réservations");
                results.text+="\n<color=#ff0000ff>Terminé avec erreur</color>";
                doitbutton.SetActive(true);
                stopbutton.SetActive(false);

                yield break;
            }

            // s counts each reservation i that has at least one later duplicate. Because of the
            // break, each i adds at most one. Three identical reservations a, b, c report (a,b)
            // and then (b,c), so s becomes 2.
            int s=0;
            for(int i=0;i<cloud.p_reserves.Count;i++)
            {
                if(pleasestop)
                {
                    results.text="<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                    results.text+="\n<color=#ff0000ff>Terminé</color>";
                    doitbutton.SetActive(true);
                    stopbutton.SetActive(false);

                    yield break;
                }
                
                // Compares each pair once, n(n-1)/2 comparisons in all, spread over n frames by
                // the yield below.
                for(int j=i+1;j<cloud.p_reserves.Count;j++)
                {
                    int lgi=cloud.p_reserves[i].origin.Length;
                    int lgj=cloud.p_reserves[j].origin.Length;
                    // Origins are compared only over the shorter length. Example: "AB12" and "AB"
                    // give lgm 2, both prefixes are "AB", so they match; lgm 0 rejects a pair
                    // where one origin is empty.
                    int lgm=Math.Min(lgi,lgj);
                    string x=cloud.p_reserves[i].origin.Substring(0,lgm);
                    string y=cloud.p_reserves[j].origin.Substring(0,lgm);
                    // A pair is a duplicate when both refunded fields are empty and the origin
                    // prefixes, types and showid all match.
                    if((cloud.p_reserves[i].refunded=="")&&(cloud.p_reserves[j].refunded=="")&&
                        (lgm>0)&&(x==y)&&(cloud.p_reserves[i].types==cloud.p_reserves[j].types)&&
                       (cloud.p_reserves[i].showid==cloud.p_reserves[j].showid))
                    {
                        // If the show is not in p_shows, pos is negative: the pair is neither
                        // reported nor counted, and the inner loop keeps searching.
                        int pos=cloud.getshowposfromid(cloud.p_reserves[i].showid);

                        if(pos>=0)
                        {
                            results.text+="\n<color=#ff0000ff>Doublon trouvé ("+cloud.p_reserves[i].id.ToString()+
                                ","+cloud.p_reserves[j].id.ToString()+") : "+
                                cloud.p_reserves[i].firstname+
                                " "+cloud.p_reserves[i].lastname+
                                " "+fullshowname(pos)+
                                " [" + cloud.p_reserves[i].origin + "]</color>";

                            s++;
                            break;
                        }
                    }
                }
                // One reservation a frame, so a click on stop is seen.
                yield return null;
            }

            results.text+="\n"+(cloud.p_reserves.Count).ToString()+" élément analysés, "+s.ToString()+" doublons de réservations trouvés";

            // Any duplicate at all makes the check fail.
            if(s==0)
            {
                results.text+="\n<color=#008000ff>Vérification réalisée avec succès, pas de doublon trouvé dans les réservations</color>";
            }
            else
            {
                results.text+="\n<color=#800000ff>Echec de la vérification, doublon(s) trouvé(s)</color>";
            }
            
            break;
        }

        results.text+="\nTerminé";
        doitbutton.SetActive(true);
        stopbutton.SetActive(false);
    }

    /// <summary>
    /// Builds the label from the show name, the short name of the room found from the show's room
    /// id, and the show date formatted with the fr-FR culture.
    /// </summary>
    string fullshowname(int pos)
    {
        return cloud.p_shows[pos].showname+" "+getroominfos(cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[pos].room)])+" "+
        cloud.p_shows[pos].dt.ToString(new CultureInfo("fr-FR"));
    }

    string getroominfos(pcloud.p_room R)
    {
        return R.shortname;
    }
}
