namespace switchboard
{
    /// <summary>
    /// The data context of a busy lamp field canvas: the canvas binds its commands only, its entries bind their own view models.
    /// </summary>
    public class BFCanvasControlViewModel
    {
    }
}
