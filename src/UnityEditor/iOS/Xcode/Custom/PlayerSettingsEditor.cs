/*
 * Holds string constants for two iOS device requirements, memory and graphics feature set. Each
 * class has a Key naming the requirement and value fields, including an empty-string Any.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.iOS;
using UnityEditor.iOS.Xcode;
using UnityEditor.iOS.Xcode.Custom;
using UnityEditor;

namespace UnityEditor.iOS.Xcode.Custom
{
	// Modified these classes to avoid loading the dll from Unity called UnityEditor.iOS.Extensions.Xcode.

	internal class MemoryRequirement
	{
		public static readonly string Key = "memory";
		public static readonly string Any = string.Empty;
		public static readonly string Mem1GB = "1GB";
		public static readonly string Mem2GB = "2GB";
	}

	internal class GraphicsRequirement
	{
		public static readonly string Key = "graphics-feature-set";
		public static readonly string Any = string.Empty;
		public static readonly string Metal1v2 = "metal1v2";
		public static readonly string Metal2v2 = "metal2v2";
	}
}
