namespace DRAVEVIO.Robotics.AW.PowerSources
{
    /// <summary>
    /// The DoWork event handler
    /// </summary>
    public delegate void DoWorkEventHandler(object sender, DoWorkEventArgs de);
}
