// Stand-in for the headset's Oculus runtime (a device): the display rate and the foveation level
// that the mod sets by reflection. They hold what is set; nothing reaches a display.
public static class OVRPlugin
{
    public static float systemDisplayFrequency { get; set; } = 72f;
}

public class OVRManager
{
    public enum FixedFoveatedRenderingLevel { Off, Low, Medium, High, HighTop }

    public static FixedFoveatedRenderingLevel fixedFoveatedRenderingLevel { get; set; }
    public static bool useDynamicFixedFoveatedRendering { get; set; } = true;
}
