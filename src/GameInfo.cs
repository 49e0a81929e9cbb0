/*
 * Holds the current game mode in one shared static instance, normal by default.
 */
namespace TelteLor
{
	// 게임 실행 모드 정보.
	public class GameInfo
	{
		public enum GameMode
		{
			Game_Normal,
			Game_Test,
		}

		public static GameInfo instance = new GameInfo();

		public GameMode game_mode = GameMode.Game_Normal;
	}
}
