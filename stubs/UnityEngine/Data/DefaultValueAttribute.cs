// Stand-in for the engine's UnityEngine.Internal.DefaultValueAttribute: marks a parameter's documented default.
using System;

namespace UnityEngine.Internal
{
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public class DefaultValueAttribute : Attribute
	{
		private readonly object m_value;

		public DefaultValueAttribute(string value)
		{
			m_value = value;
		}

		public object Value
		{
			get { return m_value; }
		}
	}
}
