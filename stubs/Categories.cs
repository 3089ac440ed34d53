// Stand-in for the portal's category and dictionary services (GALREVAN.BaseService, BaseCategories, BaseCategory,
// Dictionary): lists read from the settings sections `BaseCategories` and `Districts`, filtered, sorted and paged.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using GALREVAN.BaseCategories.Models;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Models;

namespace GALREVAN.BaseService.Entities
{
    public class BaseCategoryEntity
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsActive { get; set; }
    }
}

namespace GALREVAN.BaseCategories.Models
{
    public class BaseCategoryQueryModel : PaginationRequest
    {
        public string Type { get; set; }
        public Guid ApplicationId { get; set; }
    }
}

namespace GALREVAN.BaseCategory.Business
{
    public interface IBaseCategoryService
    {
        Task<Pagination<BaseCategoryEntity>> GetAllAsync(Guid applicationId, string type, BaseCategoryQueryModel query, RequestUser requestUser);
    }

    public class BaseCategoryService : IBaseCategoryService
    {
        private readonly IConfiguration _configuration;

        public BaseCategoryService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<Pagination<BaseCategoryEntity>> GetAllAsync(Guid applicationId, string type, BaseCategoryQueryModel query, RequestUser requestUser)
        {
            var categories = _configuration.GetSection("BaseCategories").Get<BaseCategoryEntity[]>() ?? [];
            return Task.FromResult(categories.Where(c => c.Type == type).ToPagination(query));
        }
    }
}

namespace GALREVAN.Dictionary.Entities
{
    public class District
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int ProvinceId { get; set; }
        public string CountryCode { get; set; }
        public DateTime CreatedOnDate { get; set; }
    }
}

namespace GALREVAN.Dictionary.Models
{
    public class DistrictQueryModel : PaginationRequest
    {
        public string CountryCode { get; set; }
        public int ProvinceId { get; set; }
    }

    public class DistrictResponseModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}

namespace GALREVAN.Dictionary.Business.Province
{
    public interface IDistrictRepository
    {
        Task<Pagination<District>> GetAllAsync(DistrictQueryModel query);
    }

    public class DistrictRepository : IDistrictRepository
    {
        private readonly IConfiguration _configuration;

        public DistrictRepository(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<Pagination<District>> GetAllAsync(DistrictQueryModel query)
        {
            var districts = _configuration.GetSection("Districts").Get<District[]>() ?? [];
            return Task.FromResult(districts.Where(d => d.CountryCode == query.CountryCode && d.ProvinceId == query.ProvinceId).ToPagination(query));
        }
    }
}
