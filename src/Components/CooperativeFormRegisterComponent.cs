/*
 * Builds the cooperative registration form by reading the application id from configuration and
 * fetching the portal's login page URL. It then loads three base-category lists and a district
 * list, and wraps them with an empty UserRequestModel in a CooperativeFormRegisterViewModel. Each
 * lookup is awaited in turn, so a failure in any of them ends the invocation before a view is
 * returned.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using GALREVAN.BaseCategories.Models;
using GALREVAN.BaseCategory.Business;
using GALREVAN.Dictionary.Business.Province;
using GALREVAN.Dictionary.Entities;
using GALREVAN.Dictionary.Models;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.MvcModules;
using GALREVAN.MvcModules.UserAuth.Models;
using GALREVAN.PortalMng.Business.Models;

namespace GALREVAN.MvcModules.UserAuth.Components;

public class CooperativeFormRegisterComponent : ViewComponent
{
    private readonly IPortalSettingService _portalSettingService;
    private readonly IConfiguration _configuration;
    private readonly IBaseCategoryService _baseCategoryService;

    private readonly IDistrictRepository _districtService;

    public CooperativeFormRegisterComponent(IConfiguration configuration,
        IBaseCategoryService baseCategoryService,
        IDistrictRepository districtService,
        IPortalSettingService portalSettingService)
    {
        _configuration = configuration;
        _baseCategoryService = baseCategoryService;
        _districtService = districtService;
        _portalSettingService = portalSettingService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string viewMvc)
    {

        // Guid.Parse throws if ApiSettings:ApplicationId is missing or not a GUID, so the
        // component cannot render without it; BuildBaseCategoryQueryModel parses the same key
        // again.
        var appId = Guid.Parse(_configuration["ApiSettings:ApplicationId"]);
        // The result is cast with as, so adminUrl is null both when no setting comes back and when
        // it is not a WebPortalSetting.
        var adminUrl = (await _portalSettingService.GetPortalSetting(appId) as WebPortalSetting)?.LoginPageUrl;
        //Enterprise
        var queryModelEnterprise = BuildBaseCategoryQueryModel("enterprise-type");
        // The category type is passed both as its own argument and inside the query model, and
        // each list is requested with a new, empty RequestUser.
        Pagination<BaseService.Entities.BaseCategoryEntity> listEnterprise = await _baseCategoryService.GetAllAsync(appId, queryModelEnterprise.Type, queryModelEnterprise, new RequestUser());

        //Loại hình ngành nghề kinh doanh
        var queryModelCategoryBusinessIndustry = BuildBaseCategoryQueryModel("category-business-industry-type");
        Pagination<BaseService.Entities.BaseCategoryEntity> listCategoryBusinessIndustry = await _baseCategoryService.GetAllAsync(appId, queryModelCategoryBusinessIndustry.Type, queryModelCategoryBusinessIndustry, new RequestUser());

        //Lĩnh vực hoạt động
        var queryModelCategoryActivity = BuildBaseCategoryQueryModel("category-activity-field");
        Pagination<BaseService.Entities.BaseCategoryEntity> listCategoryActivity = await _baseCategoryService.GetAllAsync(appId, queryModelCategoryActivity.Type, queryModelCategoryActivity, new RequestUser());

        //Huyên
        var listDistrict = await _districtService.GetAllAsync(BuildDistrictQueryModel());
        // AutoMap turns the District entities into response models but keeps the Pagination
        // wrapper, so only its Content is used below.
        Pagination<DistrictResponseModel> listDistrictResponse = listDistrict.AutoMap<District, DistrictResponseModel>();

        // Only each page's Content reaches the view; because every query asks for page 1 with
        // PageSize 10000, items past the first 10000 of a list are not shown.
        var model = new CooperativeFormRegisterViewModel(listEnterprise.Content, listCategoryBusinessIndustry.Content, listCategoryActivity.Content, listDistrictResponse.Content, new UserRequestModel(), adminUrl);
        // A null or empty viewMvc falls back to the default cooperative registration view.
        if (string.IsNullOrEmpty(viewMvc))
        {
            viewMvc = "~/Views/PortalModules/UserRegister/CooperativeRegister.cshtml";
        }
        
        return View(viewMvc, model);
    }

    /// <summary>
    /// Districts are filtered by fixed CountryCode and ProvinceId values and sorted with the
    /// -createdOnDate key.
    /// </summary>
    private DistrictQueryModel BuildDistrictQueryModel()
    {
        return new DistrictQueryModel
        {
            Sort = "-createdOnDate",
            PageSize = 10000,
            CurrentPage = 1,
            CountryCode = "VN",
            ProvinceId = 60
        };
    }

    /// <summary>
    /// Builds a query for a single category type, sorted with the -isActive key and limited to the
    /// application id from configuration.
    /// </summary>
    private BaseCategoryQueryModel BuildBaseCategoryQueryModel(string type)
    {

        var appId = Guid.Parse(_configuration["ApiSettings:ApplicationId"]);
        BaseCategoryQueryModel queryModel = new()
        {
            Type = type,
            Sort = "-isActive",
            PageSize = 10000,
            CurrentPage = 1,
            ApplicationId = appId
        };
        return queryModel;
    }
}
