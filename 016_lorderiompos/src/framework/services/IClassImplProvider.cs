/*
 * A generic factory that creates IClass instances, with or without a params argument list.
 */
namespace lorderio.mpos.framework.services
{
	public interface IClassImplProvider<IClass>
	{
        IClass Create();
        IClass Create(params object[] list);

    }
}
