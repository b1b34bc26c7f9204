using Microsoft.EntityFrameworkCore;
using TalriTor.API.Models;
using TalriTor.API.Services.Interfaces;

namespace TalriTor.API.Services
{
    /// <summary>
    /// Keeps the records of a DTO type in the table of the model named like it without "Dto"
    /// (PractitionerRoleDto: PractitionerRole), copying the members of the same name that hold a
    /// value (a null leaves the model's value as it is). A record is created on the record server
    /// first and keeps the id the server gives it.
    /// </summary>
    public static partial class ResourceService<T>
    {
        private static readonly Type EntityType =
            typeof(BaseEntity).Assembly.GetType($"{typeof(BaseEntity).Namespace}.{typeof(T).Name[..^3]}")!;

        public static async Task<List<T>> GetAllAsync()
        {
            var set = (IQueryable<BaseEntity>)typeof(DbContext).GetMethod(nameof(DbContext.Set), Type.EmptyTypes)!
                .MakeGenericMethod(EntityType).Invoke(RequestServices.Db, null)!;
            return (await set.ToListAsync()).Select(ToDto).ToList();
        }

        public static async Task<T?> GetByIdAsync(string id) =>
            await RequestServices.Db.FindAsync(EntityType, id) is BaseEntity entity ? ToDto(entity) : default;

        public static async Task<T?> CreateAsync(T dto)
        {
            var entity = (BaseEntity)Activator.CreateInstance(EntityType)!;
            Copy(dto!, entity);
            var medplum = RequestServices.Get<IMedplumFhirService>();
            var medplumId = entity switch
            {
                PractitionerRole practitionerRole => await medplum.CreatePractitionerRoleInMedplumAsync(practitionerRole),
                _ => null
            };
            if (medplumId == null) return default;

            entity.Id = medplumId;
            RequestServices.Db.Add(entity);
            await RequestServices.Db.SaveChangesAsync();
            return ToDto(entity);
        }

        public static async Task<T?> UpdateAsync(T dto)
        {
            if (await RequestServices.Db.FindAsync(EntityType, typeof(T).GetProperty(nameof(BaseEntity.Id))!.GetValue(dto)) is not BaseEntity entity)
                return default;
            Copy(dto!, entity);
            await RequestServices.Db.SaveChangesAsync();
            return ToDto(entity);
        }

        public static async Task<bool> RemoveAsync(string id)
        {
            var entity = await RequestServices.Db.FindAsync(EntityType, id);
            if (entity == null) return false;
            RequestServices.Db.Remove(entity);
            await RequestServices.Db.SaveChangesAsync();
            return true;
        }

        private static T ToDto(BaseEntity entity)
        {
            var dto = Activator.CreateInstance<T>();
            Copy(entity, dto!);
            return dto;
        }

        private static void Copy(object from, object to)
        {
            foreach (var source in from.GetType().GetProperties())
                if (to.GetType().GetProperty(source.Name) is { CanWrite: true } target && source.GetValue(from) is { } value)
                    target.SetValue(to, value);
        }
    }
}
