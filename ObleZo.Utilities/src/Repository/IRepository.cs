/*
 * Generic entity store; Find looks up by string id and may return null.
 */
namespace ObleZo.Utilities.Repository;

public interface IRepository<TEntity>
{
    TEntity[] FindAll();

    TEntity? Find(string id);

    void Delete(TEntity entity);

    void Insert(params TEntity[] entities);

    void Upsert(params TEntity[] entities);
}
