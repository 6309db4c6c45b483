// The Unity host's part: the game's start-up methods, then its frames, with this command line.
UnityEngine.Player.Run(typeof(Calritia.Game.GameRoot).Assembly);
