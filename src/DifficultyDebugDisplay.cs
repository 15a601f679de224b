/*
 * Draws a debug chart of difficulty values over a range of levels using immediate-mode GUI. Start
 * sizes dots, padding and font relative to the screen width. SetDifficultyCurve must be called
 * before OnGUI draws anything, because OnGUI reads the stored values and info strings.
 * SetDifficultyCurve also mirrors the values into an AnimationCurve keyed by level, and builds the
 * info lines from the DifficultyManager on the same object and from the game's difficulty data.
 * OnGUI draws a background, a grid line at each whole value, dots along rising segments, labelled
 * points, a red target marker and the info text.
 */
using System.Linq;
using UnityEngine;


public class DifficultyDebugDisplay : MonoBehaviour
{
    public AnimationCurve DifficultyCurve;

    /// <summary>
    /// Index i holds the value for level startingLevel + i.
    /// </summary>
    private float[] difficultyCurve;

    private float curveMaxValue;
    private float curveMinValue;
    private float screenScale;

    private Vector2 padding;
    private Vector2 chartSize;
    private Vector2 dotSize;

    private GUIStyle textStyle;

    private int startingLevel;
    private int targetLevel;

    private DifficultyManager difficultyManager;
    private string[] infos;
	
    public void Start()
    {
	    screenScale = (Screen.width / 2048.0f); // Shows pixel count based on the maximum Ipad Pro horizontal resolution
	    // For example, a 1024-pixel-wide screen gives a scale of 0.5, so dots are 10 pixels and
	    // padding is 50 pixels.
	    dotSize = new Vector2(20, 20) * screenScale;
        padding = new Vector2(100, 100) * screenScale;
        // The chart fills the screen minus one padding on each side.
        chartSize = new Vector2(Screen.width, Screen.height) - padding * 2;

        textStyle = new GUIStyle();
        textStyle.fontSize = Mathf.RoundToInt(30 * screenScale);
        textStyle.alignment = TextAnchor.MiddleCenter;
        textStyle.fontStyle = FontStyle.Bold;
    }

    public void SetDifficultyCurve(float[] difficultyCurve, int startingLevel, int targetLevel)
    {
        this.difficultyCurve = difficultyCurve;
        this.curveMinValue = difficultyCurve.Min();
        this.curveMaxValue = difficultyCurve.Max();
        this.startingLevel = startingLevel;
        this.targetLevel = targetLevel;

        DifficultyCurve = new AnimationCurve();
        // Keys run from startingLevel upward. For example, a start of 5 with 3 values gives keys
        // at 5, 6 and 7.
        for (int i = startingLevel; i < difficultyCurve.Length + startingLevel; i++)
        {
            DifficultyCurve.AddKey(i, difficultyCurve[i - startingLevel]);
        }

        difficultyManager = GetComponent<DifficultyManager>();

        // The manager caches only the last mission number it computed. This call makes targetLevel
        // the cached one.
        float difficultyCurveValue = difficultyManager.getDifficultyCurveValue(targetLevel);
        float performanceModifierValue = GameData.Instance.GetDifficultyData().GetPerformanceDifficultyModifier(targetLevel);
        DifficultyData difficultyData = GameData.Instance.GetDifficultyData();
        
        infos = new string[] {
            string.Format("Lambda log base: {0}", difficultyManager.LambdaLogarithmBase),
            string.Format("Lambda smoothing: {0}", difficultyManager.LambdaSmoothingConstant),
		    string.Format("System progression smoothing: {0}", difficultyManager.SystemProgressionSmoothingConstant),
            string.Format("Damage curve multiplier: {0}", difficultyManager.GetDamageCurveMultiplier()),
            string.Format("Health curve multiplier: {0}", difficultyManager.GetHealthCurveMultiplier()),
            string.Format("Target level: {0}", targetLevel),
		    string.Format("Difficulty curve value: {0}", difficultyCurveValue),
            string.Format("Health multiplier value: ({0} + {1}) * {2} + 1 = {3}", difficultyCurveValue, performanceModifierValue, difficultyManager.GetHealthCurveMultiplier(), GameData.Instance.getHealthDifficultyMultiplier()),
            string.Format("Damage multiplier value: ({0} + {1}) * {2} + 1 = {3}", difficultyCurveValue, performanceModifierValue, difficultyManager.GetDamageCurveMultiplier(), GameData.Instance.getDamageDifficultyMultiplier()),
            string.Format("Perf. sector index {0}, avg performance {1}, attempts {2}", difficultyData.CurrentChapterNumber,  difficultyData.CurrentChapterAveragePerformance,  difficultyData.CurrentChapterMissionAttempts),
            string.Format("Perf. difficulty modifier {0}", performanceModifierValue)
        };
    }


    public void OnGUI()
    {
        GUI.color = Color.gray;

        // The background starts at half the padding and is one padding larger than the chart, so
        // it extends half a padding beyond the chart on every side.
        GUI.DrawTexture(new Rect(padding / 2, chartSize + padding), Texture2D.whiteTexture);

        float horStep = chartSize.x / (difficultyCurve.Length - 1);
        // If the minimum and maximum are equal, this divides by zero and gives an infinite float
        // step rather than an exception.
        float vertStep = chartSize.y / (curveMaxValue - curveMinValue);

        int vertMin = (int)Mathf.Ceil(curveMinValue);
        int vertMax = (int)Mathf.Floor(curveMaxValue);

        // This is the y position of the lowest whole value. For example, min 1.4, max 3.7 and a
        // chart 230 high give a step of 100 and an offset of 230 - 0.6*100 = 170. Grid lines then
        // fall at 170 for value 2 and 70 for value 3.
        float stepsYOffset = chartSize.y - (vertMin - curveMinValue) * vertStep;

        GUI.color = new Color(0.4f, 0.4f, 0.4f);

        // Grid
        for (int i = 0; i <= vertMax - vertMin; i++)
        {
            GUI.DrawTexture(new Rect(padding + new Vector2(0, stepsYOffset - vertStep * i), new Vector2(chartSize.x, 5 * screenScale)), Texture2D.whiteTexture);
        }

        Vector2[] points = new Vector2[difficultyCurve.Length];

        for (int i = 0; i < difficultyCurve.Length; i++)
        {
            // The y axis is flipped because GUI y grows downward. Half a dot is subtracted so each
            // point is the corner of a dot-sized square centred on the value.
            points[i] = padding + (new Vector2(i * horStep, chartSize.y - (difficultyCurve[i] - curveMinValue) * vertStep)) - dotSize / 2;
        }

        GUI.color = Color.red;
        // The marker is drawn only when the target is not below the first charted level.
        if(targetLevel - startingLevel >= 0)
        {
            GUI.DrawTexture(new Rect(points[targetLevel - startingLevel] - (dotSize * 2), dotSize * 4), Texture2D.whiteTexture);
        }

        GUI.color = Color.white;

        // Graph
        for (int i = 0; i < difficultyCurve.Length - 1; i++)
        {
            if (difficultyCurve[i] < difficultyCurve[i + 1])
            {
                // Only rising segments get intermediate dots, 50 per unit of rise, truncated. For
                // example, a rise of 0.5 gives 25 dots at fractions 1/26 through 25/26 of the
                // segment.
                int total = (int)((difficultyCurve[i + 1] - difficultyCurve[i]) * 50);

                for (int j = 0; j < total; j++)
                {
                    Vector2 position = Vector2.Lerp(points[i], points[i + 1], ((float)j + 1) / (total + 1));

                    GUI.DrawTexture(new Rect(position, dotSize / 2), Texture2D.whiteTexture);
                }
            }
        }

        textStyle.alignment = TextAnchor.MiddleCenter;

        // Points
        for (int i = 0; i < difficultyCurve.Length; i++)
        {
            Vector2 point = points[i];

            GUI.DrawTexture(new Rect(point - dotSize, dotSize * 2), Texture2D.whiteTexture);
            // The level number is drawn on the dot, and the value to two decimals is drawn 60
            // scaled pixels above it.
            GUI.Label(new Rect(point - dotSize, dotSize * 2), (startingLevel + i).ToString(), textStyle);
            GUI.Label(new Rect(point - dotSize - new Vector2(0, 60) * screenScale, dotSize * 2), difficultyCurve[i].ToString("0.00"), textStyle);
        }

        textStyle.alignment = TextAnchor.MiddleLeft;

        for (int i = 0; i < infos.Length; i++)
        {
            // Info lines are stacked 40 scaled pixels apart, starting at the top-left padding
            // corner.
            GUI.Label(new Rect(padding + new Vector2(0, i * 40) * screenScale, new Vector2(400, 20) * screenScale), infos[i], textStyle);
        }
    }
}
