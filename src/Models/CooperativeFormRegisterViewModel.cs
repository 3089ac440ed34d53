/*
 * Holds what a cooperative registration form needs: the category and district lists that fill its
 * choices, the submitted organisation details with optional avatar and document uploads, and an
 * admin URL.
 */
using Microsoft.AspNetCore.Http;
using GALREVAN.Framework.Models;
using GALREVAN.Identity.Entities.Enums;
using GALREVAN.Identity.Models.UserModels;
using GALREVAN.Framework.MvcModules;
using GALREVAN.Framework.Common;
using GALREVAN.Identity.Common;
using System.Collections.Generic;
using GALREVAN.BaseService.Entities;
using GALREVAN.Dictionary.Models;

namespace GALREVAN.MvcModules.UserAuth.Models
{
    public class CooperativeFormRegisterViewModel
    {
        /// <summary>
        /// The constructor only assigns its arguments; lists are kept as given, so a null list
        /// stays null.
        /// </summary>
        public CooperativeFormRegisterViewModel(IEnumerable<BaseCategoryEntity> listEnterprise,
            IEnumerable<BaseCategoryEntity> listCategoryBusinessIndustry,
            IEnumerable<BaseCategoryEntity> listCategoryActivity,
            IEnumerable<DistrictResponseModel> listDistrict,
            UserRequestModel userRequestModel,
            string adminUrl)
        {
            ListEnterprise = listEnterprise;
            ListCategoryBusinessIndustry = listCategoryBusinessIndustry;
            ListCategoryActivity = listCategoryActivity;
            ListDistrict = listDistrict;
            UserRequestModel = userRequestModel;
            AdminUrl = adminUrl;
        }
        public IEnumerable<BaseCategoryEntity> ListEnterprise { get; set; }
        public IEnumerable<BaseCategoryEntity> ListCategoryBusinessIndustry { get; set; }
        public IEnumerable<BaseCategoryEntity> ListCategoryActivity { get; set; }
        public IEnumerable<DistrictResponseModel> ListDistrict { get; set; }
        public UserRequestModel UserRequestModel { get; set; }
        public string AdminUrl { get; set; }
    }

    /// <summary>
    /// Every text field is a plain string, including status and the address parts, so this model
    /// applies no format or range checks. AvatarFile holds an uploaded image, and AvatarUrl sits
    /// beside it as a string.
    /// </summary>
    public class UserRequestModel
    {
        public string Code { get; set; }
        public string BusinessLicenseNumber { get; set; }
        public string Name { get; set; }
        public string EnterpriseType { get; set; }
        public string Business { get; set; }
        public string FieldOfActivity { get; set; }
        public string Status { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Province { get; set; }
        public string District { get; set; }
        public string Ward { get; set; }
        public string Street { get; set; }
        public string Representor { get; set; }
        public string PhoneNumberRepresentor { get; set; }
        public string Position { get; set; }
        public string AvatarUrl { get; set; }
        public IFormFile AvatarFile { get; set; }
        /// <summary>
        /// Each entry pairs a document name with its own uploaded file, so several files can be
        /// posted with the form.
        /// </summary>
        public IEnumerable<DocumentModel> Documents { get; set; }
    }

    /// <summary>
    /// Binds one uploaded file together with the name entered for it.
    /// </summary>
    public class DocumentModel
    {
        public string DocumentName { get; set; }
        public IFormFile File { get; set; }
    }
}
