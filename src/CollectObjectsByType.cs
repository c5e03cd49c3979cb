/*
 * Editor tool that finds every object of the same runtime type as m_object, filters the results,
 * and keeps them in m_list sorted by name. CollectObjects fills the list, and both select actions
 * only check that it is not empty, so it must run first. An object is kept when it sits under this
 * transform and is active in the hierarchy, unless m_childOnly or m_mustBeActiveInHierarchy turns
 * that test off. Remove drops one entry and ignores any exception.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class CollectObjectsByType : MonoBehaviour
{
	/// <summary>
	/// Only the runtime type of this object matters; it is the sample used for the search.
	/// </summary>
	[HeaderAttribute("Type:", order = 1)]
	public Object m_object;
	public bool m_includeInactive = true;
	public bool m_childOnly = true;
	public bool m_mustBeActiveInHierarchy;
	[HideInInspector]
	public List<Object> m_list;
	[ContextMenu("Print object type")]
	public void PrintObjectType()
	{
		if (m_object == null)
		{
			Console.Log("CollectObjectsByType: object is null");
		}
		else
		{
			Console.Log("CollectObjectsByType: " + m_object.GetType().ToString());
		}
	}
	public void Remove(Object o)
	{
		try
		{
			m_list.Remove(o);
		}
		catch
		{
		}
	}
	[ContextMenu("Collect Objects")]
	public void CollectObjects()
	{
		if (m_object == null)
		{
			Console.Log("CollectObjectsByType:: null");
			return;
		}
		m_list.Clear();
		// FindObjectsOfType returns only active loaded objects, while
		// Resources.FindObjectsOfTypeAll also returns inactive objects and loaded assets such as
		// prefabs.
		Object[] found = (!m_includeInactive) ? UnityEngine.Object.FindObjectsOfType(m_object.GetType()) : Resources.FindObjectsOfTypeAll(m_object.GetType());
		foreach (Object item in found)
		{
			m_list.Add(item);
		}
		string text = "CollectObjectsByType:: " + m_list.Count + "\n";
		List<Object> list = new List<Object>();
		foreach (Object candidate in m_list)
		{
			// Both flags start true, so objects that are neither GameObject nor Component,
			// such as a Material, always pass both filters.
			bool isChild = true;
			bool isActive = true;
			if (candidate is GameObject)
			{
				// IsChildOf is also true for this transform itself, so the collector's own object
				// counts as a child.
				isChild = (candidate as GameObject).transform.IsChildOf(base.transform);
				isActive = (candidate as GameObject).activeInHierarchy;
			}
			if (candidate is Component)
			{
				isChild = (candidate as Component).transform.IsChildOf(base.transform);
				isActive = (candidate as Component).gameObject.activeInHierarchy;
			}
			// Keep the item if it is a child or the child test is off, and it is active or the
			// active test is off.
			if ((isChild || !m_childOnly) && (isActive || !m_mustBeActiveInHierarchy))
			{
				list.Add(candidate);
			}
			// The log line is written for every candidate, rejected ones included, with both flag
			// values.
			text += "    " + candidate.name + "\t: allow\t" + isChild + ",\tactive\t" + isActive + ",\t;\n";
		}
		// Sorts by name with string.CompareTo, which compares by culture.
		list.Sort((Object i1, Object i2) => i1.name.CompareTo(i2.name));
		m_list.Clear();
		foreach (Object kept in list)
		{
			m_list.Add(kept);
		}
		Console.Log(text);
	}
	[ContextMenu("Select all")]
	public void SelectThemAll()
	{
		if (m_list.Count <= 0)
		{
			Console.LogError("CollectObjectsByType:: no objects in list");
		}
	}
	[ContextMenu("Select all gameobjects")]
	public void SelectThemAllGameObjects()
	{
		if (m_list.Count <= 0)
		{
			Console.LogError("CollectObjectsByType:: no objects in list");
			return;
		}
		List<GameObject> list = new List<GameObject>();
		foreach (Object item in m_list)
		{
			if (item is GameObject)
			{
				list.Add(item as GameObject);
			}
			if (item is MonoBehaviour && (item as MonoBehaviour).gameObject != null)
			{
				list.Add((item as MonoBehaviour).gameObject);
			}
		}
	}
}
