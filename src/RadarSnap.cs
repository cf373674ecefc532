// Radar.ScaleRadar keeps this edge of the radar view fixed when it resizes it.
[System.Serializable]
public enum RadarSnap
{
Top,
Bottom
}
