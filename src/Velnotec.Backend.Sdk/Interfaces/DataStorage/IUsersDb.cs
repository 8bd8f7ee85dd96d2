using Velnotec.Sdk.Models;

using System;
using System.Threading.Tasks;

namespace Velnotec.Backend.Sdk.Interfaces.DataStorage;

/// <summary>
/// Provides methods for creating, updating, and deleting users and for obtaining already registered ones.
/// </summary>
public interface IUsersDb
{
	/// <summary>
	/// Create a user and register it in the storage.
	/// </summary>
	public Task<User> CreateUserAsync(Guid id, string firstName, string lastName, string email);

	/// <summary>
	/// Update a given user registered in the underlying storage.
	/// </summary>
	/// <param name="id">The unique ID for the user to be updated.</param>
	public Task<User> UpdateUserAsync(Guid id, string firstName, string lastName, string email);

	/// <summary>
	/// Overload taking a whole user object, used when more than the name and e-mail fields changed.
	/// </summary>
	public Task<User> UpdateUserAsync(User user);

	/// <summary>
	/// Gets a registered user that match the provided id.
	/// </summary>
	public Task<User> GetUserAsync(Guid id);

	/// <summary>
	/// Delete a user registered in the underlying storage.
	/// </summary>
	public Task DeleteUserAsync(Guid userId);
}
