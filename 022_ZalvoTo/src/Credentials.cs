namespace ZalvoTo
{
    /// <summary>
    /// Body posted to the token service: the instance the token is for.
    /// </summary>
    public class Credentials<T>
    {
        public T uid { get; set; }

        public Credentials(T uid)
        {
            this.uid = uid;
        }
    }
}
