/*
 * Reads keys and on-screen hold buttons each frame and drives the assigned vehicle. Disabled
 * controls or an engaged hand brake keep it braked; otherwise accelerate and brake fire
 * independently, so both can run in one frame.
 */
using UnityEngine;
using ProGamesKit.UI;

public class VehicleInput : MonoBehaviour 
{
	public bool disableControls;
	public bool handBrake;

    [HideInInspector]
    public Vehicle5 vehicle;

    // keys
    public KeyCode keyAccelerate = KeyCode.RightArrow;
    public KeyCode keyBrake = KeyCode.LeftArrow;
    public UIRepeatButton buttonAccelerate;
    public UIRepeatButton buttonBrake;

    private void Awake()
    {
    	disableControls = false;
    	// Starts with the hand brake engaged, so the vehicle stays held until handBrake is
    	// cleared.
    	handBrake = true;
    }

    // Update is called once per frame
    void Update()
    {
    	if( vehicle != null)
    	{
    		bool accelButton = Input.GetKey(keyAccelerate) || (buttonAccelerate != null && buttonAccelerate.ButtonHeld);
    		if(disableControls)
    		{
    			vehicle.HandBrake();
    			return;
    		}
    		else if(handBrake)
    		{
    			vehicle.HandBrake();
    			if(accelButton)
    			{
    				// While held, accelerate input only calls AccelerateNeutral.
    				vehicle.AccelerateNeutral();
    			}
    		}
    		else
    		{
	    		if(accelButton)  {
	                vehicle.Accelerate();
	            }
	            if(Input.GetKey(keyBrake) || (buttonBrake != null && buttonBrake.ButtonHeld))  { 
	                vehicle.Brake();
	            }
	        }
        }
    }
}
