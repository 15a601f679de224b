/*
 * Spawn creates a persistent object whose Start runs two coroutines: one forces a garbage
 * collection every real-time second and adds the change in allocated memory to totalLeaked, and
 * the other turns the growth of totalLeaked over each ten-second window into leakPerS. Update
 * samples allocated memory each frame, and OnGUI draws these figures.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.Profiling;

public class MemoryChecker : MonoBehaviour {
    long memBefore;
    long prevMem;
    long leak;
    System.TimeSpan leakSpan;

    long memory;
    float lerpedAmount;

    public static void Spawn()
    {
        GameObject mc = new GameObject("MEMORY CHECKER");
        mc.AddComponent<MemoryChecker>();
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine(ForcedGCMeasuring());
        StartCoroutine(LeakSpeedMeasure());
        // This keeps the checker and its running coroutines alive when scenes load.
        DontDestroyOnLoad(gameObject);
    }

    double leakPerS;

    IEnumerator LeakSpeedMeasure()
    {
        float LeakCheckTime = 10f;
        WaitForSecondsRealtime wait = new WaitForSecondsRealtime(LeakCheckTime);
        while (true)
        {
            long leaksBefore = totalLeaked;
            yield return wait;
            long leaksAfter = totalLeaked - leaksBefore;
            // If totalLeaked rises by 20480 bytes during the wait, leakPerS is 2048 bytes per
            // second, shown as 2.00 kB/s.
            leakPerS = leaksAfter / LeakCheckTime;
        }
    }

    bool measured = false;

    long totalLeaked = 0;
    int leakChecks;
    IEnumerator ForcedGCMeasuring()
    {
        while (true)
        {
            float DeltaTime = 1f; // s
            yield return new WaitForSecondsRealtime(DeltaTime);
            System.GC.Collect();
            uint fNowLevel = Profiler.GetTotalAllocatedMemory();
            // fPrevLevelAfter starts at 0, so the first pass only records a baseline; the
            // subtraction is done in long, so a drop in memory lowers totalLeaked.
            if (fPrevLevelAfter > 0)
            {
                long leaked = fNowLevel - fPrevLevelAfter;
                measured = true;
                totalLeaked += leaked;
                leakChecks++;
            }
            fPrevLevelAfter = fNowLevel;
        }
    }

    long maxMem = 0;

    long minMem = 100000000000;
    long lowestMemoryPoint = 100000000000;
    bool rising;
    bool prevRising;
    long prevd = 0;
    long fPrevLevelAfter = 0;
    IEnumerator MemoryLogging()
    {
        string path = "memorystate.txt";
        File.Create(path).Close();

        while (true)
        {
            File.AppendAllText(path, (Profiler.GetTotalAllocatedMemory() / 1.048576e+06).ToString("0.00")  + "\r\n");


            yield return new WaitForSecondsRealtime(1);
        }
    }

    void Update()
    {
        memory = Profiler.GetTotalAllocatedMemory();
    }

    void DrawString(int x, int y, string str)
    {
        // Two black copies, offset one pixel each way, outline the label before it is drawn in the
        // caller's color.
        Color o = GUI.color;
        GUI.color = Color.black;
        GUI.Label(new Rect(x + 1, y + 1, Screen.width, Screen.height), str);
        GUI.Label(new Rect(x - 1, y - 1, Screen.width, Screen.height), str);
        GUI.color = o; 
        GUI.Label(new Rect(x, y, Screen.width, Screen.height), str);
    }
    void OnGUI()
    {
        GUI.color = new Color(0,0,0,0.4f);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
        // The overlay is drawn before scaling, so it covers the screen, while each later label
        // doubles in size, e.g. y 40 lands at 80.
        GUI.matrix = Matrix4x4.Scale(Vector3.one * 2f);
        GUI.color = Color.white;

        DrawString(3,3,"===== MEMORY CHECK ====");
        DrawString(3, 20, "Allocated: " + (memory / 1024d).ToString("0.00") + " kB");
        if (leakPerS>0)
        {
            float leak = (float)leakPerS;
            GUI.color = Color.red;
            DrawString(3, 40, "LEAKS: " + (leak / 1024d).ToString("0.00") + " kB/s");
        }
        else
        {
            GUI.color = measured ? Color.green : Color.yellow;
            DrawString(3,40,"LEAKS: Not detected - O.K " + (measured ? "" : "Checking / In Progress ..."));
        }
        GUI.color = Color.white;
        DrawString(3, 60, "TOTAL LEAKAGE: " + (totalLeaked / 1024d).ToString("0.00") + " kB");
        DrawString(3, 80, "Checked: " + leakChecks + " times");
    }
}
