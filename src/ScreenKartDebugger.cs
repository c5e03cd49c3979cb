/*
 * Declares a debug screen built on ScreenMain that holds UI sliders, their labels and a
 * KartBehaviour reference, and exposes a static instance property that only this class can assign.
 */
using UnityEngine;

public class ScreenKartDebugger : ScreenMain
{ 
    internal static	ScreenKartDebugger	instance	{ get; private set; }

	UISlider[] sliders;
	UILabel[] sliderLabels;
	
	KartBehaviour kart; 

    #region Unity callback methods

	void Awake()
	{
	}

    #endregion Unity callback methods

    #region Public methods

	void OnSliderChangeValue(int index)
	{
	}

	//--------    

	public void OpenPanel(){
	}

	private void UpdateSliders(KartInputStatus kartInputStatus)
	{
	}
	



	private void LoadPreset(int slot)
	{
	}

	private void ApplyStatus(KartInputStatus kartInputStatus)
	{
	}

	
	private void OnClosePanel()
	{
	}

	private void ChangeTimeScale()
	{
	}

    #endregion Public methods

    #region Private methods



    #endregion Private methods
}
