namespace DRAVEVIO.Robotics.AW.PowerSources
{
    /// <summary>
    /// The RunWorkerCompleted event handler
    /// </summary>
    public delegate void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs re);
}
