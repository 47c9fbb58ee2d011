/*
 * Controls the on-screen arrow buttons for racing. InstantiateTouchControls binds each Part to a
 * child of Main.ButtonsMeshesTransform, UpdateActiveness shows the buttons only on the race
 * screen, and UpdateTouchControls lays them out. GetHVBasedOnTouch turns the two touch points into
 * horizontal and vertical input. Instantiation must come first because the other methods index
 * TouchButton with no null checks, and layout must come before hit tests because those read
 * bPosition.
 */
using UnityEngine;

public class TouchControl : MonoBehaviour 
{
	public static Transform ae;
	//Update Active control
	public static bool 
		tEnabled = false,
		tLastEnabled = false;
	
	/// <summary>
	/// Indexed by Part values, with four slots matching Part.Count.
	/// </summary>
	public static TouchButtonClass[] TouchButton = new TouchButtonClass[(int)Part.Count];
	public enum Part {ArrowUp,ArrowDown,ArrowLeft,ArrowRight,Count}   
	
	public class TouchButtonClass
	{
		public Transform bTransform;
		public Part bPart;
		public Vector2 bPosition;
	}
	
	/// <summary>
	/// Button width as a fraction of the screen; the vertical size is bSize times
	/// Main.ResolutionAspect.
	/// </summary>
	public static float bSize = 0.1375f;
	
	public static void InstantiateTouchControls()
	{
		for(int p = 0; p < (int)Part.Count; p ++)
		{
			
			Transform at = null;                            
			if(p == (int)Part.ArrowUp)
			{
				at = Main.ButtonsMeshesTransform.FindChild("UpArrow");
			}
			else if(p == (int)Part.ArrowDown)
			{
				at = Main.ButtonsMeshesTransform.FindChild("DownArrow");
			}
			else if(p == (int)Part.ArrowLeft)
			{
				at = Main.ButtonsMeshesTransform.FindChild("LeftArrow");
			}
			else if(p == (int)Part.ArrowRight)
			{
				at = Main.ButtonsMeshesTransform.FindChild("RightArrow");
			}
			
			TouchButtonClass tm = new TouchButtonClass();
			tm.bTransform = at;
			tm.bPart = (Part)p;
			at.parent = Main.ButtonsMeshesTransform;
			
			TouchButton[p] = tm;
			
		}
		Main.TouchControlInstantiated = true;    
	}
	
	public static void UpdateActiveness()
	{
		tEnabled = Main.CurrentScreen == Main.MenuScreens.Race;
		
		// Buttons change state only when Helpers.LastNotEqualCurrent reports a difference against
		// tLastEnabled, which is passed by ref.
		if(Helpers.LastNotEqualCurrent(ref tLastEnabled, tEnabled))
		{
			for(int p = 0; p < (int)Part.Count; p ++)
			{                                                    
				TouchButton[p].bTransform.gameObject.SetActive(tEnabled);
			}
		}
	}
	
	public static void UpdateTouchControlsInterfacePlane(Part p)
	{
		InterfaceHelpers.UpdateInterfacePlane
			(TouchButton[(int)p].bTransform, 
			TouchButton[(int)p].bPosition, 
			new Vector2(bSize, bSize*Main.ResolutionAspect),
			25.0f);      	
	}
	
	//Actual position update - there is a close connection with IsPointInButton function. They should be mirrored.
	public static void UpdateTouchControls()
	{
		if(tEnabled)
		{      
			// Positions are button centres in normalised coordinates: Down sits bottom-left with
			// Up one button plus gap above it, and Right sits bottom-right with Left one button
			// plus gap to its left. With InterfaceOffset 0.01, Down x = 0.07875 and Left x = 1 -
			// 0.07875 - 0.1475 = 0.77375.
			TouchButton[(int)Part.ArrowDown].bPosition = 
			new Vector2(bSize*0.5f + Main.InterfaceOffset, (bSize*0.5f +  Main.InterfaceOffset)*Main.ResolutionAspect); 
			TouchButton[(int)Part.ArrowUp].bPosition = 
			TouchButton[(int)Part.ArrowDown].bPosition + new Vector2(0, (bSize + Main.InterfaceOffset)*Main.ResolutionAspect);
			TouchButton[(int)Part.ArrowRight].bPosition = 
			new Vector2(1-bSize*0.5f - Main.InterfaceOffset,  (bSize*0.5f +  Main.InterfaceOffset)*Main.ResolutionAspect);
			TouchButton[(int)Part.ArrowLeft].bPosition = 
			TouchButton[(int)Part.ArrowRight].bPosition - new Vector2(bSize + Main.InterfaceOffset, 0);
			
			for(int p = 0; p < (int)Part.Count; p ++)
			{
				UpdateTouchControlsInterfacePlane((Part)p);
			}
		}
	}
	
	public static bool IsPointInButton(Vector2 p, int ButtonNumber)
	{
		// Uses the same size and bPosition as the layout, so hits match the drawn buttons.
		Vector2 bDim = new Vector2(bSize, bSize*Main.ResolutionAspect) ;   
		Vector2 bPos = TouchButton[ButtonNumber].bPosition;
		return Main.IsPointInButtonDimensions(p, bDim, bPos);
	}
	
	public static Vector2 GetHVBasedOnTouch(bool discrete)
	{ 
		int h = 0, v = 0; 
		bool[] ccb_arr = new bool[(int)Part.Count], scb_arr = new bool[(int)Part.Count]; //Current Channel Button Array, Second Current Button Array
		// Index i runs in Part order, so slots 0 to 3 mean Up, Down, Left and Right.
		for(int i = 0; i < (int)Part.Count; i++)
		{
			ccb_arr[i] = IsPointInButton(Main.TouchPosition, i);
			scb_arr[i] = IsPointInButton(Main.Touch2Position, i);
		}  
		
		// The first touch picks the primary axis in priority Up, Down, Left, Right, and the second
		// touch can only add the other axis. A first touch on Up with a second on Right gives (1,
		// 1), two touches on Left give (-1, 0), and only a second touch gives (0, 0).
		if(ccb_arr[0])   //U
		{
			v = 1;
			if(scb_arr[2])         {h = -1;}
			else if(scb_arr[3])    {h = 1;}
		}
		else if(ccb_arr[1]) //D
		{
			v = -1;
			if(scb_arr[2])         {h = -1;}
			else if(scb_arr[3])    {h = 1;}
		}
		else if(ccb_arr[2]) //L
		{
			h = -1;
			if(scb_arr[0])         {v = 1;}
			else if(scb_arr[1])    {v = -1;}
		}
		else if(ccb_arr[3]) //R
		{	
			h = 1;
			if(scb_arr[0])         {v = 1;}
			else if(scb_arr[1])    {v = -1;}
		}
		
		return new Vector2(h, v);
	}
}
