namespace Project_and_RenriVio_Synch
{
    internal partial class MSProjectApplication
    {
        /// <summary>
        /// Members number implicitly from zero, so reordering them changes their integer values.
        /// </summary>
        public enum SynchDirection : int
        {
            RenriVio,
            MPP,
            BothOnly,
            AllDirection,
        }

        /// <summary>
        /// RenriVio and MPP here share integers 0 and 1 with SynchDirection.
        /// </summary>
        public enum IntegratedSystemKey : int
        {
            RenriVio,
            MPP,
        }
    }
}
