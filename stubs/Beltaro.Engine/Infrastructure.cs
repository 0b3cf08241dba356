// Stand-in for the maker's framework Beltaro.Engine: the infrastructure abstraction data sources build on.
namespace Beltaro.Engine.Infrastructure.Abstraction;

public interface IQueryableSource<T>
{
    IQueryable<T> AsQueryable();
}
