namespace ZALRIVIO.CustomEntities
{
    public struct ZALRIVIOCircle
    {
        private int CentreX; // Centre of red-eye X
        private int CentreY; // Centre of red-eye Y
        private int Radius;
    }
}
