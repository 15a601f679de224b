/*
 * Draws a debug overlay with Unity's immediate-mode GUI, one row per configured trophy, showing
 * the trophy's row number, its trimmed Id, the player's progress against its target, and the share
 * of players who hold it. Start computes the layout once from the screen size. OnGUI rebuilds
 * every row on each GUI pass from GameData and TrophiesManager, so the rows follow the live state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class DebugTrophyRoomDisplay : MonoBehaviour {

    public Vector2 scrollPosition = Vector2.zero;

    private Vector2 padding;
    private Vector2 chartSize;
    private float screenScale;
    private GUIStyle textStyle;
    private Vector2 labelSize;
    private Rect chartRect;

    private void Start()
    {
        // All sizes scale against a 2048-pixel reference width. On a 1024-pixel screen the factor
        // is 0.5, which gives 50-pixel padding and a 15-point font.
        screenScale = Screen.width / 2048f;

        padding = new Vector2(100, 100) * screenScale;
        chartSize = new Vector2(Screen.width, Screen.height) - padding * 2;
        labelSize = new Vector2(chartSize.x, 50 * screenScale);

        // The box starts at half the padding and is one padding smaller than the screen, so it
        // leaves a half-padding margin on every side.
        chartRect = new Rect(padding / 2, chartSize + padding);
        textStyle = new GUIStyle();
        textStyle.fontSize = Mathf.RoundToInt(30 * screenScale);
        textStyle.alignment = TextAnchor.MiddleLeft;
        textStyle.fontStyle = FontStyle.Bold;
        textStyle.fixedWidth = 4;

    }

    void OnGUI()
    {
        //Draw the border for the graph
        GUI.color = Color.gray;
        GUI.DrawTexture(chartRect, Texture2D.whiteTexture);

        PioneerTrophies trophies = GameData.Instance.getTrophies();
        List<string> trophiesIds = trophies.TrophiesDictionary.Keys.ToList();
        scrollPosition = GUI.BeginScrollView(chartRect, scrollPosition, new Rect(0,0, chartRect.x, trophiesIds.Count * labelSize.y + padding.y * 2));
     
        for (int i = 0; i < trophiesIds.Count; i++)
        {
            Trophy trophy = trophies.TrophiesDictionary[trophiesIds[i]];
            // Completed trophies are drawn dark green and the others black.
            textStyle.normal.textColor = trophy.IsProgressCompleted() ? new Color(0f, 0.7f, 0f) : Color.black;

            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0,-4}", (i + 1)));
            sb.Append(" ");
            // Remove(0, 7) drops the first seven characters of the Id and throws if the Id is
            // shorter than that.
            sb.Append(string.Format("{0,-40}", trophy.Id.Remove(0, 7)));

            GUI.Label(new Rect(new Vector2(0, labelSize.y * i) + padding, labelSize), sb.ToString(), textStyle);

            // Clearing the builder lets it be reused for the second column of the same row.
            sb.Length = 0;
            sb.Append(GameData.Instance.GetTrophyProgress(trophy));
            sb.Append("/");
            sb.Append(string.Format("{0,-10}", trophy.TargetValueProgress));
            sb.Append(TrophiesManager.GetPercentageOfPlayersThatHaveTrophy(trophy.Id));
            sb.Append("% PLAYERS");
            // The second column starts 900 reference pixels in and is scaled like the rest of the
            // layout.
            GUI.Label(new Rect(new Vector2(900 * screenScale, labelSize.y * i) + padding, labelSize), sb.ToString(), textStyle);

        }

        GUI.EndScrollView();

    }

}
