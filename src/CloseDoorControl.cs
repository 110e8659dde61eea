/*
 * Swaps which of two sets of door objects is active each time an object tagged Player enters this
 * 2D trigger, and plays a sound. While eventStat is 0, DoorObj0 is shown and DoorObj1 hidden, and
 * when it is 1 the reverse holds. Start applies the initial state.
 */
using System.Collections.Generic;
using HunterPocShared;
using UnityEngine;

public class CloseDoorControl : MonoBehaviour
{
    public List<GameObject> DoorObj0;
    public List<GameObject> DoorObj1;

    private int eventStat;
    // Start is called before the first frame update
    void Start()
    {
        Refresh();
    }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject != null && collision.gameObject.tag == "Player")
        {
            AudioSEManager.GetInstance().OnUpdownTank();

            // Flips between 0 and 1, so a second entry restores the doors from before the first.
            eventStat = (eventStat == 0) ? 1 : 0;

            Refresh();
        }
    }

    private void Refresh()
    {
        if (DoorObj0 != null)
        {
            foreach (var go in DoorObj0)
            {
                go.SetActive(eventStat == 0);
            }
        }

        if (DoorObj1 != null)
        {
            foreach (var go in DoorObj1)
            {
                go.SetActive(eventStat != 0);
            }
        }
    }
}
