namespace TelteLor.UI
{
	/// <summary>
	/// Where a renderer stands against a Clipper's box.
	/// </summary>
	public enum ClipState
	{
		// Not clipped by anything: there is no clipper, or nothing was tested yet.
		None,
		// Wholly inside the clip box; drawn as it is.
		Entire,
		// Crosses an edge of the clip box; the parts outside have to be cut off.
		Partial,
		// Wholly outside the clip box; not drawn.
		Invisible,
		// Answer of Clipper.ClipRect: the rect crossed the box and was cut down to the part
		// inside it (positions and UVs changed).
		InsertedAndChanged,
	}
}
