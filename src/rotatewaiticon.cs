/*
 * Spins the object one degree clockwise about Z every physics step, so speed follows the fixed
 * timestep.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class rotatewaiticon : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
    private void FixedUpdate()
    {
        transform.Rotate(new Vector3(0, 0, -1));
    }

}
