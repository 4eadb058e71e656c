namespace Alsatix.Monocles {
    public interface IUpdateable {
        void UpdateFromCaller();
    }
}
