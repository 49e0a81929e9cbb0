// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System;

namespace UnityEngine
{
	// AddComponent adds the named components first when they are missing.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] m_types;

		public RequireComponent(Type requiredComponent)
		{
			m_types = new Type[] { requiredComponent };
		}
	}

	// Scripts with it also get their callbacks while Application.isPlaying is false.
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class HideInInspector : Attribute
	{
	}
}
