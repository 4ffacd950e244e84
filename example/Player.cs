// The host's part of the player loop: typed commands stand for the UI's events and the keys,
// each runs frames, and the screen shows the texts, the menus and the field.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Unity.MLAgents;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
    public const string Usage = "usage: nurses|patients|infected [N] | infection R | state on|off | rl on|off | press Z|X|C|Return|V|Space|M | wait S [W|A|D ...]";

    public static void Start()
    {
        // The invariant culture makes float.TryParse read "0.5" and makes the reward format print
        // a dot, whatever the machine's settings.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        GameScene.Register();
        Engine.LoadScene(GameScene.Name);
    }

    /// <summary>
    /// The search runs afresh on every use, and First throws if no GameController exists.
    /// </summary>
    public static GameController Game =>
        Resources.FindObjectsOfTypeAll(typeof(GameObject)).Cast<GameObject>()
            .Select(g => g.GetComponent<GameController>()).First(c => c != null);

    // Carries out one typed line, the UI's events in a frame of their own; false when it can't be read.
    public static bool Run(string line)
    {
        // Empty entries are dropped, so doubled spaces don't shift the words.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Words from the third on are read as keys for wait, and an unknown name becomes null.
        var keys = words.Skip(2).Select(Key).ToList();
        switch (words.FirstOrDefault())
        {
            // One word passes an empty string, and two words are accepted only when the second is
            // an integer: "nurses 5" passes "5", while "nurses x" falls to default.
            case "nurses" or "patients" or "infected" when words.Length == 1 || words.Length == 2 && int.TryParse(words[1], out _):
                var number = words.Length == 2 ? words[1] : "";
                if (words[0] == "nurses") Game.GetNumberOfNurses(number);
                else if (words[0] == "patients") Game.GetNumberOfPatients(number);
                else Game.GetNumberOfInfected(number);
                break;
            // The ratio must lie between 0 and 1 inclusive, so "infection 1.5" is rejected.
            case "infection" when words.Length == 2 && float.TryParse(words[1], out var ratio) && ratio >= 0 && ratio <= 1:
                Game.GetInfectionRatio(ratio);
                break;
            case "state" or "rl" when words.Length == 2 && words[1] is "on" or "off":
                if (words[0] == "state") Game.SetInternalStateProperty(words[1] == "on");
                else Game.ChangeAgentType(words[1] == "on");
                break;
            // This returns before the shared Engine.Frame below, so a press runs no frame of its
            // own here.
            case "press" when words.Length == 2 && Key(words[1]) is KeyCode key:
                Engine.Press(key);
                return true;
            // It runs round(seconds / frameTime) frames with the given keys held in each; a null
            // key rejects the line, and Math.Round rounds halves to even, so 2.5 frames gives 2.
            case "wait" when words.Length >= 2 && !keys.Contains(null) && float.TryParse(words[1], out var seconds) && seconds >= 0:
                for (int i = 0; i < Math.Round(seconds / Engine.frameTime); i++)
                    Engine.Frame(keys.Select(k => k.Value).ToArray());
                return true;
            default:
                return false;
        }
        Engine.Frame();
        return true;
    }

    /// <summary>
    /// Case is ignored; numeric words are refused because Enum.TryParse would accept any number,
    /// such as "7", as a KeyCode.
    /// </summary>
    static KeyCode? Key(string word) => Enum.TryParse(word, true, out KeyCode key) && !int.TryParse(word, out _) ? key : null;

    public static string Screen()
    {
        var game = Game;
        var screen = new StringBuilder();
        screen.AppendLine(string.Join("  ", new[] { game.nurseCurrentCount, game.patientCurrentCount, game.infectedCurrentCount,
            game.ptInfectedCurrentCount, game.MaskedCurrentCount, game.infectionRatio, game.visibilityOption, game.totalTime,
            game.totalInfected }.Select(t => t.gameObject.name + ": " + t.text)));
        screen.AppendLine(string.Join("  ", new[] { game.inputMenu, game.controlMenu, game.gameOver }
            .Select(p => p.name + (p.activeSelf ? ": shown" : ": hidden"))));
        screen.Append("field: " + string.Join("  ", new[] { "Nurse", "Agent", "Patient", "Infected", "Masked" }
            .Select(tag => tag + " " + GameObject.FindGameObjectsWithTag(tag).Length)));
        // Instantiate names clones with a "(Clone)" suffix, and SwitchInfected carries no tag, so
        // its copies are found among the untagged objects.
        screen.Append("  infected models " + GameObject.FindGameObjectsWithTag("Untagged").Count(g => g.name == "SwitchInfected(Clone)"));
        // Material has no == of its own, so this counts the houses that hold the very redHouse
        // object.
        screen.AppendLine("  red houses " + GameObject.FindGameObjectsWithTag("House").Count(h => h.GetComponent<MeshRenderer>().material == game.redHouse));
        foreach (var nurse in GameObject.FindGameObjectsWithTag("Agent"))
            screen.AppendLine($"RL nurse at {nurse.transform.position}: reward {nurse.GetComponent<Agent>().GetCumulativeReward():+0.##;-0.##;0}");
        return screen.ToString();
    }
}
