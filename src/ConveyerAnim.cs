/*
 * Drives one conveyor tile. Update animates its sprites while the linked ConveyerControl has a
 * nonzero curValue, and the trigger callbacks take over the player while they stand on the tile.
 * GetMoveDire turns the control's sign, dire and the belt axis into a direction string. With no
 * arrow held the player is carried that way, an arrow steps them off, and leaving the trigger
 * restores control.
 */
using UnityEngine;

public class ConveyerAnim : MonoBehaviour
{
    public bool openUp;
    public bool openLeft;
    public bool openRight;
    public bool openDown;

    public ConveyerControl conveyerControl;
    public ConveyerSpriteSO spriteSO;

    /// <summary>
    /// dire multiplies the frame step and flips GetMoveDire's result; any value not above zero
    /// takes the reversed branch there.
    /// </summary>
    public int dire=1;
    public ConveyerType conveyerType2;

    SpriteRenderer spriteRenderer;

    float timer;
    int index;

    void Start()
	{
        spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.sprite = spriteSO.spriteArr[0];

    }

    /// <summary>
    /// Each direction tests the opposite side's flag: moving down checks openUp, and moving left
    /// checks openRight.
    /// </summary>
    internal bool CanMove(Vector2 direction)
	{
        if (direction==Vector2.down&&openUp)
		{
            return true;
		}
        if(direction==Vector2.left&&openRight)
		{
            return true;
		}
        if(direction==Vector2.right&&openLeft)
		{
            return true;
		}
        if(direction==Vector2.up&&openDown)
		{
            return true;
		}

        return false;

    }

    void Update()
    {
        if(conveyerControl==null)
		{
            return;
		}

        if(conveyerControl.curValue == 0)
		{
            return;
		}

        timer += Time.deltaTime;

        if (timer < ConstantSet.deltaTime)
            return;

        // Resetting the timer to 0 drops leftover time, so at most one frame step happens per
        // Update.
        timer = 0;

        ChangeIndex();

        spriteRenderer.sprite = spriteSO.spriteArr[index];

    }

    void ChangeIndex()
	{
        // The step is curValue × dire, so curValue 1 with dire -1 walks the frames backward.
        index += conveyerControl.curValue * dire;

        // Wrapping jumps to the last or first frame rather than carrying the overshoot: from index
        // 5 of 6 frames, a step of 2 gives 7 and then 0.
        if(index<0)
		{
            index = spriteSO.spriteArr.Length - 1;
        }
        else if(index>=spriteSO.spriteArr.Length)
		{
            index = 0;
		}
	}

    private void OnTriggerEnter2D(Collider2D collision)
	{
	
	}

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Layer 3 together with the Player tag identifies the player, here and in OnTriggerStay2D.
        if (collision.gameObject != null && collision.gameObject.layer == 3)
        {
            if ("Player".Equals(collision.gameObject.tag))
            {

                GameManager.GetInstance().isFrozenStep = false;
                GameManager.GetInstance().player.GetComponent<PlayerContorlNew>().canOperate = true;
                GameManager.GetInstance().player.GetComponent<PlayerContorlNew>().SetMoveSpeed(null, null);
            }
        }
    }

    /// <summary>
    /// This runs every physics step while the player overlaps, so it disables input each time and
    /// only acts once the previous move has finished.
    /// </summary>
    void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject != null && collision.gameObject.layer == 3)
        {
            if ("Player".Equals(collision.gameObject.tag))
            {
                PlayerContorlNew playerControl = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
                playerControl.canOperate = false;
                // The direction is computed before the moving check; it is null when the belt is
                // stopped, which later blocks carrying.
                string moveDire = GetMoveDire();

                if (playerControl.isMovingFlag)
                {
				
                    return;
                }
              
				// Arrows are checked in the order up, down, left, right; the first one pressed
				// wins and unfreezes stepping.
				if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsPressing())
				{
					
                    GameManager.GetInstance().isFrozenStep = false;
                    playerControl.SetMoveSpeed(moveDire, "Up");
                    playerControl.directionRecord = "Up";
                    playerControl.Move(Vector3.up, false);
					
                }
                else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsPressing())
                {
                    // nextPos is the snapped tile one below this belt.
                    Vector3 nextPos = Vector3.down + MathUtil.FormatPos(transform.position);

                    (bool, bool) conveyerDown = TransformUtil.IsDownConveyer(nextPos);
                    // The two-tile case applies only on a horizontal belt whose lower neighbour
                    // reports a down conveyor.
                    if (conveyerDown.Item1 && conveyerType2 == ConveyerType.LeftRight)
                    {
						if (TransformUtil.CanMove(nextPos, Vector2.down, new int[] { 23 }))
						{
							if(conveyerDown.Item2)
							{
                                //进垂直传送带传送到下方
                                playerControl.directionRecord = "Down";// 先更新面朝的方向
                                Vector3 nextNextPos = Vector3.down + Vector3.down + MathUtil.FormatPos(transform.position);
                                // This skips nextPos and lands two tiles below instead of stepping
                                // one.
                                playerControl.MoveToPos(nextNextPos);
                            }
                            else
							{
                                GameManager.GetInstance().isFrozenStep = false;
                                playerControl.SetMoveSpeed(moveDire, "Down");
                                playerControl.directionRecord = "Down";
                                playerControl.Move(Vector3.down, false);
                            }
                            
						}
                        else
						{
                            //如果脚下是悬崖，就正常走。悬崖会负责后面的传送
                            GameManager.GetInstance().isFrozenStep = false;
                            playerControl.SetMoveSpeed(moveDire, "Down");
                            playerControl.directionRecord = "Down";// 先更新面朝的方向
                            playerControl.Move(Vector3.down, false);
                        }

                    }
                    else
					{
						GameManager.GetInstance().isFrozenStep = false;
                        playerControl.SetMoveSpeed(moveDire, "Down");
						playerControl.directionRecord = "Down";// 先更新面朝的方向
						playerControl.Move(Vector3.down, false);
					}
				
                }
                else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsPressing())
                {
                 
                    GameManager.GetInstance().isFrozenStep = false;
                    playerControl.SetMoveSpeed(moveDire, "Left");
                    playerControl.directionRecord = "Left";
                    playerControl.Move(Vector3.left, false);
                }
                else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsPressing())
                {
               
                    GameManager.GetInstance().isFrozenStep = false;
                    playerControl.SetMoveSpeed(moveDire, "Right");
                    playerControl.directionRecord = "Right";
                    playerControl.Move(Vector3.right, false);
                }
                else
				{
                    // With no arrow held, a running belt freezes normal stepping, resets the speed
                    // to moveSpeedOrigin, syncs team followers to it and then carries the player.
                    if (!string.IsNullOrEmpty(moveDire))
                    {
                        GameManager.GetInstance().isFrozenStep = true;
                        playerControl.moveSpeed = playerControl. moveSpeedOrigin;
                        GameManager.GetInstance().UpdateTeamFollowMoveSpeed(playerControl.moveSpeed);
                        playerControl.MoveWithConveyer(moveDire);
                    }
                  
                }

            }
        }

    }

    string GetMoveDire()
	{
        string moveDire=null;

        // Direction table: LeftRight with curValue 1 and dire 1 gives Right, while curValue -1 and
        // dire 1 gives Left; UpDown maps the same way to Up and Down. curValue 0 or another type
        // returns null.
        if (conveyerControl.curValue > 0)
		{
            if(conveyerType2==ConveyerType.LeftRight)
			{
                if (dire > 0)
                    moveDire = "Right";
                else
                    moveDire = "Left";
            }
            else if(conveyerType2==ConveyerType.UpDown)
			{
                if (dire > 0)
                    moveDire = "Up";
                else
                    moveDire = "Down";
            }
        }
        else if(conveyerControl.curValue < 0)
        {
            if (conveyerType2 == ConveyerType.LeftRight)
            {
                if (dire > 0)
                    moveDire = "Left";
                else
                    moveDire = "Right";
            }
            else if (conveyerType2 == ConveyerType.UpDown)
            {
                if (dire > 0)
                    moveDire = "Down";
                else
                    moveDire = "Up";
            }
        }

        return moveDire;
	}
}
