/*
 * Adds the Advanced FPS Counter to the scene at Start. It is set to background mode and made a
 * child of this object. Debug builds also register a "stats" console command. That command
 * switches the counter to normal mode and turns on FPS rendering, device info and font
 * auto-scaling.
 */
using CodeStage.AdvancedFPSCounter;
using CodeStage.AdvancedFPSCounter.Modules.Fps;
using UnityEngine;

public class AFPSCounterContainer : MonoBehaviour
{
    [Tooltip("Time interval between FPS record")]
    public float delayTime;

    public virtual void Start() {
		if (Debug.isDebugBuild) {
			AFPSCounter.AddToScene(true);
			//скрываем его
			AFPSCounter.Instance.OperationMode = OperationMode.Background;
			ConsoleCommandManager.RegisterConsoleCommand("stats", toggleAFPSCounterVisibility,
				"Show/Hide FPS and memory stats");
			AFPSCounter.Instance.transform.SetParent(transform);
		}
		else {
			AFPSCounter.AddToScene(true);
			//скрываем его
			AFPSCounter.Instance.OperationMode = OperationMode.Background;
			AFPSCounter.Instance.transform.SetParent(transform);
		}
	}
	
	//обработка нажатия кнопки
	public void toggleAFPSCounterVisibility() {
		// Only acts when the counter is not already in Normal mode. When it is in Normal mode, the
		// call changes nothing.
		if (AFPSCounter.Instance.OperationMode != OperationMode.Normal) {
			//меняем режим счетчика
			AFPSCounter.Instance.OperationMode = OperationMode.Normal;
			//отображаем счетчик ФПС
			AFPSCounter.Instance.fpsCounter.Render = true;
			// Auto-add and new-line are set together with Render so the FPS line is laid out on
			// its own line when shown.
			AFPSCounter.Instance.fpsCounter.RenderAutoAdd = true;
			AFPSCounter.Instance.fpsCounter.RenderNewLine = true;
			//отображаем информацию об устройстве
			((BaseCounterData)AFPSCounter.Instance.deviceInfoCounter).Enabled = true;
			//устанавливаем размер шрифта исходя из разрешения экрана
			AFPSCounter.Instance.AutoScale = true;
			
			AFPSCounter.Instance.transform.SetParent(transform);
	}
}
}
