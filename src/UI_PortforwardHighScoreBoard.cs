/*
 * Shows the top Port Forward arcade score for each of six minigames on one board. GetAllHighScores
 * gathers them into an array whose positions follow GameIndex, and Awake writes each one into its
 * text slot, sets the titles and closes the panel on cancel.
 */
using UnityEngine;
using TMPro;
using Minigames;

public class UI_PortforwardHighScoreBoard : UI_Panel, IRecordInstance
{
    public static UI_PortforwardHighScoreBoard instance;
    public TMP_Text entry_legit, entry_letloose, entry_herder, entry_burrow, entry_glider, entry_weave;
    public TMP_Text title_legit, title_letloose, title_herder, title_burrow, title_glider, title_weave, title;

    public void RecordInstance() => instance = this;
    void Update()
    {
        if (closing || opening)
            return;

        InputController.GetInputObjects(out var inputController, out var player);
        if (inputController.CancelBtn(player))
        {
            BeginClose();
        }
    }

    private void Awake()
    {
        // Indexed by GameIndex, which must keep the same order as the array built in
        // GetAllHighScores.
        var everyScore = GetAllHighScores();

        RenderHS(everyScore[(int)GameIndex.legit], entry_legit);
        RenderHS(everyScore[(int)GameIndex.letloose], entry_letloose);
        RenderHS(everyScore[(int)GameIndex.weave], entry_weave);
        RenderHS(everyScore[(int)GameIndex.herder], entry_herder);
        RenderHS(everyScore[(int)GameIndex.burrow], entry_burrow);
        RenderHS(everyScore[(int)GameIndex.glider], entry_glider);

        title.text = NewRainbowText.GetRainbowText(NewRainbowText.BasicColors(), (string)TextObject.Create("UI_ArcadeGames/leaderBoardTitle", "Port Forward Leader Board"));
        // English uses fixed stylised titles; other languages use each game's player-facing name.
        if(MetaManager.lang == LocalizedGroup.Language.en)
        {
            title_legit.text = "=leg it=";
            title_letloose.text = "*let loose*";
            title_burrow.text = "!bittle!\n!burrow!";
            title_weave.text = "whirlitzer ~weave~";
            title_glider.text = "!gleamy glider!";
            title_herder.text = "[plobpen]";
        }
        else
        {
            title_legit.text = ArcadeMinigamesManager.PlayerFacingNameOfGame("arcadeLegsyRunnerA");
            title_letloose.text = ArcadeMinigamesManager.PlayerFacingNameOfGame("arcadeLegsyRunnerB");
            title_burrow.text = ArcadeMinigamesManager.PlayerFacingNameOfGame("arcadeBittleBurrow");
            title_weave.text = ArcadeMinigamesManager.PlayerFacingNameOfGame("arcadeWeave");
            title_glider.text = ArcadeMinigamesManager.PlayerFacingNameOfGame("arcadeGleamyGlider");
            title_herder.text = ArcadeMinigamesManager.PlayerFacingNameOfGame("arcadePlobpen");
        }
    }

    public static ArcadeHighScoreContext[] GetAllHighScores()
    {
        string legit = "arcadeLegsyRunnerA";
        string letLoose = "arcadeLegsyRunnerB";
        string weave = Minigames.ArcadeWeave.ArcadeWeaveManager.GetMinigameID();
        string herder = Minigames.ArcadeHerder.ArcadeHerderManager.GetMinigameID();
        string burrow = Minigames.ArcadeBittleBurrow.ArcadeBittleBurrowManager.GetMinigameID();
        string glider = Minigames.ArcadeGleamyGlider.ArcadeGleamyGliderManager.GetMinigameID();

       // The order here is legit, letloose, weave, herder, burrow, glider, and it must match
       // GameIndex.
       return new ArcadeHighScoreContext[] { GetHS(legit), GetHS(letLoose), GetHS(weave), GetHS(herder), GetHS(burrow), GetHS(glider) };
    }

    private static ArcadeHighScoreContext GetHS(string id)
    {
        var hs = ManagerSingleton<ArcadeMinigamesManager>.I().GetHighScores(id);
        // Takes the first entry of the game's score list through SafeFetch.
        return HelperMonkey.SafeFetch(0, hs);
    }

    void RenderHS(ArcadeHighScoreContext topscore, TMP_Text entry)
    {
        // A game without a score shows "null - null".
        string name = topscore == null ? "null" : topscore.name;
        string score = topscore == null ? "null" : topscore.score.ToString();

        // The player's own score is tinted so it stands out from the preset names.
        if (topscore != null && topscore.isPlayerScore)
            entry.text = $"<color=#fff0c3>{name} - {score}</color>";
        else
            entry.text = $"{name} - {score}";
    }

    public enum GameIndex
    {
        legit,
        letloose,
        weave,
        herder,
        burrow,
        glider
    }
}
