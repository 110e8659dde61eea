/*
 * A switch tile under a ConveyerControl parent: while the player overlaps it facing Up, it sets
 * the parent's curValue to its own value.
 */
using UnityEngine;

public class ConveyerControlItem : MonoBehaviour
{

    public int value;
    ConveyerControl conveyerControl;

    bool hasUp = false;

    void Start()
    {
        conveyerControl = transform.parent.GetComponent<ConveyerControl>();
    }


    void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject != null && collision.gameObject.layer == 3)
        {
            if ("Player".Equals(collision.gameObject.tag))
            {
                if ( collision.gameObject.GetComponent<PlayerContorlNew>().directionRecord.Equals("Up"))
                {
                   
                    // hasUp makes the switch fire once per Up-facing visit, and facing any other
                    // way re-arms it.
                    if(!hasUp)
					{
                        hasUp = true;
                        conveyerControl.OnClickBtn(value);
                    }
                   


                }
                else
				{
                    hasUp = false;
                }


            }
        }

    }

}
