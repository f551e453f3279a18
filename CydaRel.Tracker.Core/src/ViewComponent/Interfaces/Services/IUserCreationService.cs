/*
 * Contract with one asynchronous method that takes a company Guid and yields a
 * UserContextAppEntity.
 */
using System;
using System.Threading.Tasks;
using CydaRel.Tracker.Core.InMemoryDatabase.AppEntities;

namespace CydaRel.Tracker.Core.ViewComponent.Interfaces.Services;

public interface IUserCreationService
{
    Task<UserContextAppEntity> CreateNewUserAccountFromDevice(Guid companyGuid);
}
