using UnityEngine;

public class ScreenMain : ScreenBase 
{
	//Use this class to control positions and animation if needeed, and customizated screen events that don't fit the ScreenBase class.
}
