// Stand-in for the Unity engine's PhysicMaterial: friction and bounce values kept as set (no contact solver reads them).
namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
		public PhysicMaterial()
		{
		}

		public PhysicMaterial(string name)
		{
			this.name = name;
		}

		public float dynamicFriction { get; set; } = 0.6f;

		public float staticFriction { get; set; } = 0.6f;

		public float bounciness { get; set; }

		public PhysicMaterialCombine frictionCombine { get; set; } = PhysicMaterialCombine.Average;

		public PhysicMaterialCombine bounceCombine { get; set; } = PhysicMaterialCombine.Average;

		internal PhysicMaterial Copy()
		{
			PhysicMaterial copy = new PhysicMaterial(name + " (Instance)");
			copy.dynamicFriction = dynamicFriction;
			copy.staticFriction = staticFriction;
			copy.bounciness = bounciness;
			copy.frictionCombine = frictionCombine;
			copy.bounceCombine = bounceCombine;
			return copy;
		}
	}
}
