/*
 * Compares the device's total memory, in megabytes, against a minimum and invokes
 * OnInsufficientMemory when the device has less. The minimum passed in by the caller replaces the
 * serialized value unless forceMemoryRequirements is set. The check runs once, guarded by a flag
 * that only CloseApplication clears before quitting.
 */
using UnityEngine;
using UnityEngine.Events;

public class DeviceMemoryVerification : MonoBehaviour
{
    public bool IsRequirementsMet => isRequirementsMet;
    /// <summary>
    /// Finds the component in the scene on first use, and searches again if the cached one was
    /// destroyed.
    /// </summary>
    public static DeviceMemoryVerification Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<DeviceMemoryVerification>();
            }

            return instance;
        }
    }


    [Header("Main settings")]
    [Range(500f, 30000f)] [SerializeField] private int minimumMemoryRequirements = default;
    [Tooltip("If it's active memory requirements will be from variable even if SWRVE is active")] [SerializeField] private bool forceMemoryRequirements = default;
    private int currentDeviceMemorySize = default;
    private bool isRequirementsMet = default;
    private bool isRequirementCalculate = default;
    private static DeviceMemoryVerification instance = default;
    [SerializeField] private UnityEvent OnInsufficientMemory = default;

    /// <summary>
    /// This method is used only for checking device memory for dedicated devices (like AllDocube)
    /// </summary>
    /// <param name="memoryReqirementsFromSwrve"></param>
    public void CheckMemoryRequirementsForUserDevice(int memoryReqirementsFromSwrve)
    {
        // Later calls do nothing, so the first minimum passed in is the one that counts.
        if (!isRequirementCalculate)
        {
            isRequirementCalculate = true;
            CheckDeviceMemorySize();
            CalculateRequirements(memoryReqirementsFromSwrve);
        }
    }
    private void CalculateRequirements(int memoryReqirementsFromSwrve)
    {
        if (!forceMemoryRequirements)
        {
            minimumMemoryRequirements = memoryReqirementsFromSwrve;
        }
        // MemHelper answers 0 when it cannot read the device's memory: 0 means unknown, not too little.
        if (currentDeviceMemorySize > 0 && minimumMemoryRequirements > currentDeviceMemorySize)
        {
            isRequirementsMet = false;
            OnInsufficientMemory.Invoke();
        }
        else
        {
            isRequirementsMet = true;
        }
    }
    private void CheckDeviceMemorySize()
    {
        // Converts bytes to megabytes. Example: 4294967296 / 1024 / 1024 = 4096.
        currentDeviceMemorySize = (int)(VELVADOR.MemHelper.GetTotalMemory() / 1024f / 1024f);
    }
    public void CloseApplication()
    {
        isRequirementCalculate = false;
        Application.Quit();
    }
}
