public class OneTimePrizeInfo
{
    // The asset path of the prize's prefab.
    public string prefab;
}
