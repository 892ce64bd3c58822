// Stand-in for the SOD.Common library, which can't be had here: Lib.SaveGame, whose events the game's
// side raises around its own load, new game and save, and Lib.GameMessage.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SOD.Common.Helpers;

namespace SOD.Common
{
    public static class Lib
    {
        public static SaveGame SaveGame { get; } = new SaveGame();
        public static GameMessage GameMessage { get; } = new GameMessage();
    }
}

namespace SOD.Common.Helpers
{
    public sealed class SaveGameArgs : EventArgs
    {
        public SaveGameArgs(string filePath) { FilePath = filePath; }

        public string FilePath { get; }
    }

    public sealed class SaveGame
    {
        public event EventHandler<SaveGameArgs> OnBeforeLoad, OnAfterLoad, OnAfterSave;
        public event EventHandler OnBeforeNewGame, OnAfterNewGame;

        // One seed always gives one number.
        public uint GetUniqueNumber(string seed) => BitConverter.ToUInt32(SHA256.HashData(Encoding.UTF8.GetBytes(seed)), 0);

        // The game's side calls these around its own load, new game and save.
        public void Load(string path, Action load)
        {
            OnBeforeLoad?.Invoke(this, new SaveGameArgs(path));
            load();
            OnAfterLoad?.Invoke(this, new SaveGameArgs(path));
        }

        public void NewGame(Action start)
        {
            OnBeforeNewGame?.Invoke(this, EventArgs.Empty);
            start();
            OnAfterNewGame?.Invoke(this, EventArgs.Empty);
        }

        public void Save(string path, Action save)
        {
            save();
            OnAfterSave?.Invoke(this, new SaveGameArgs(path));
        }
    }

    public sealed class GameMessage
    {
        // What has been shown on screen, oldest first.
        public List<string> Shown { get; } = new List<string>();

        public void Broadcast(string message, InterfaceController.GameMessageType type, InterfaceControls.Icon icon)
        {
            Shown.Add(message);
            Console.WriteLine($"[{type}] {message}");
        }
    }
}
