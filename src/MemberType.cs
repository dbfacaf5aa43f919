namespace Undying
{
    public enum MemberType
    {
        Anling,
        Cody,
    }
}
