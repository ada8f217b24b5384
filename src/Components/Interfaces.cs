/*
 * Declares the contracts used by this component: string encryption and decryption with a
 * caller-supplied key, a generic repository with integer-id operations plus a procedure-name
 * builder, and an options repository.
 */
using System.Collections.Generic;
using Fusion.EncryptedUserProfile.Entities;

namespace Fusion.EncryptedUserProfile.Components
{
    internal interface IAES
    {
        string Decrypt(string ciphertext, string key);
        string Encrypt(string plainText, string key);
    }

    public interface IEntityRepository<T>
    {
        void InsertItem(T entity);
        void DeleteItem(int itemId);
        void DeleteItem(T entity);
        IEnumerable<T> GetItems();
        T GetItem(int itemId);
        void UpdateItem(T entity);
        string BuildAdoProcedureName(string procedure);
    }

    internal interface IGlobalOptionsRepository : IEntityRepository<GlobalOptionsInfo>
    {
        /// <summary>
        /// Adds a lookup by string id next to the inherited integer GetItem, which still exists.
        /// </summary>
        GlobalOptionsInfo GetItem(string itemId);
    }
}
