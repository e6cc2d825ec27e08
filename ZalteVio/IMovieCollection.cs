namespace ZalteVio
{
	/// <summary>
	/// Interface for the movie collection. 
	/// </summary>
	public interface IMovieCollection
	{
	    /// <summary>
	    /// Read-only here, so callers cannot replace the array through this interface.
	    /// </summary>
	    MovieInfo[] MovieData
		{
			get;
		}
	}
}
