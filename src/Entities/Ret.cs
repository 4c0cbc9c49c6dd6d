namespace DORNEVIO.Entities
{
    public class Ret
    {
        public Object? status { get; set; }
        public bool? IstokenExpired { get; set; }
        public Object? data { get; set; }
        public string? message { get; set; }
    }
}
