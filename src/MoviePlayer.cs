/*
 * Plays a video file full screen, letterboxed on black, with full playback controls.
 */
using UnityEngine;

namespace TelteLor{
public class MoviePlayer {
	static public void PlayMovie(string path){
        Handheld.PlayFullScreenMovie(path,Color.black,FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit);    
	}
}
}
