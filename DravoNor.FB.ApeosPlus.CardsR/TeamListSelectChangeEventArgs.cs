namespace DravoNor.FB.ApeosPlus.CardsR
{
    /// <summary>
    /// TeamListSelectChangeEvent Args.
    /// </summary>
    public class TeamListSelectChangeEventArgs
    {
        /// <summary>
        /// Gets Id.
        /// </summary>
        public long Id { get; private set; }
        /// <summary>
        /// Gets Name.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="TeamListSelectChangeEventArgs"/> class.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="name">Name.</param>
        public TeamListSelectChangeEventArgs(long id, string name)
        {
            // Both values are set only here; the private setters keep a handler from changing the
            // team it was handed.
            this.Id = id; 
            this.Name = name;
        }
    }

}
