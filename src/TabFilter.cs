/*
 * A plain holder of a tab's label, filter id and press callback, read by TabSystem.SetupTabSystem.
 */
using UnityEngine;

public class TabFilter {
	public string name;
	public int filterId;
	public OnPressTabFilter callback;

	public TabFilter(string name, int filterId, OnPressTabFilter callback){
		this.name = name;
		this.filterId = filterId;
		this.callback = callback;
	}
}
