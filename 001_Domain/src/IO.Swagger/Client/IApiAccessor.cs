namespace IO.Swagger.Client
{
    /// <summary>
    /// What every API class offers: the configuration it sends with and its exception factory
    /// </summary>
    public interface IApiAccessor
    {
        /// <summary>
        /// Gets or sets the configuration object
        /// </summary>
        Configuration Configuration { get; set; }

        /// <summary>
        /// Gets or sets what turns a failed response into an exception
        /// </summary>
        ExceptionFactory ExceptionFactory { get; set; }
    }
}
