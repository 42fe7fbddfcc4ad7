namespace EvviVan
{
    // The space an override's position or rotation is given in (parsed from its name): the
    // world, the target's parent, or the main camera's space.
    public enum Space
    {
        World,
        Local,
        Camera
    }
}
