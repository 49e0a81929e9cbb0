// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FullScreenMovieControlMode
	{
		Full = 0,
	}

	public enum FullScreenMovieScalingMode
	{
		AspectFit = 1,
	}

	// No movie is shown: each request is added to Handheld.played_movies for tests.
	public static class Handheld
	{
		public struct Movie
		{
			public string path;
			public Color bgColor;
			public FullScreenMovieControlMode controlMode;
			public FullScreenMovieScalingMode scalingMode;
		}

		public static readonly List<Movie> played_movies = new List<Movie>();

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			played_movies.Add(new Movie { path = path, bgColor = bgColor, controlMode = controlMode, scalingMode = scalingMode });
			return true;
		}
	}
}
