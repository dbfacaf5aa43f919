/*
 * Interface for objects told when aiming begins and ends.
 */
namespace Undying
{
    public interface IAim
    {
        void AimBegin();

        void AimEnd();
    }
}
