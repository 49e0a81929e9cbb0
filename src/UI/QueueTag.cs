namespace TelteLor.UI
{
	/// <summary>
	/// Render queue numbers as Unity uses them; callers add their own offset to the number
	/// ((int)tag + offset).
	/// </summary>
	public enum QueueTag
	{
		// Leave the material's queue alone. -1 is also what Material.renderQueue takes for "use
		// the shader's own queue".
		None = -1,
		Background = 1000,
		Geometry = 2000,
		AlphaTest = 2450,
		Transparent = 3000,
		Overlay = 4000,
	}
}
