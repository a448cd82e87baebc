/*
 * Stores security.txt settings for each domain in a key-value store and serves them as a public
 * text file. Two session-validated ajax actions load and save a SecurityTxtModel under the fixed
 * StorageKey, using the model's Id as the domain key. The public action reads the record for the
 * domain of the current request and renders it line by line. Nothing is served for a domain until
 * a record has been saved for it.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Http;
using QuaraNo.Cms.Session;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Security.Controllers
{
    /// <summary>
    /// The System role is required for the admin actions here, while SecurityTxt lifts the
    /// requirement with AuthorizationRequired(false).
    /// </summary>
    [AuthorizationRequired(Authentication.CmsAuthorizationRoles.System)]
    public class CmsSecurityController : CmsRequestContextControllerBase
    {
        #region Fields

        public readonly CmsKeyValueStoreHelper KeyValueStoreHelper;

        /// <summary>
        /// All three actions share this key, so changing it leaves previously saved records
        /// unreachable.
        /// </summary>
        public const string StorageKey = "cms/security-txt";

        #endregion

        #region Constructors

        public CmsSecurityController(CmsRequestContext requestContext, CmsKeyValueStoreHelper keyValueStoreHelper) : base(requestContext)
        {
            KeyValueStoreHelper = keyValueStoreHelper;
        }

        #endregion

        #region Methods

        [AjaxRequest()]
        [SessionUpdate()]
        [SessionRequestValidator()]
        public virtual IActionResult DomainDetails([FromBody] SecurityTxtModel model)
        {
            // The Id is the domain id used as the store key, so a missing body or missing Id is
            // rejected before any lookup.
            if (model?.Id == null)
                throw new InvalidRequestException();

            using var entityHelper = EntityHelper.Create();

            var response = this.CreateResponse<SecurityTxtModel>();
            response.Data = KeyValueStoreHelper.Deserialize<SecurityTxtModel>(entityHelper, model.Id.Value, StorageKey);
            // When nothing has been stored yet, the editor receives an empty model instead of
            // null.
            response.Data ??= new SecurityTxtModel();
            // The requested Id is copied back so that a later save targets the same domain.
            response.Data.Id = model.Id;
            response.Succes = true;
            return Json(response);
        }

        [AjaxRequest()]
        [SessionUpdate()]
        [SessionRequestValidator()]
        public virtual IActionResult DomainDetailsSave([FromBody] SecurityTxtModel model)
        {
            if (model?.Id == null)
                throw new InvalidRequestException();

            using var entityHelper = EntityHelper.Create();

            var response = this.CreateResponse<SecurityTxtModel>();
            // The [Required] and [Url] attributes on the model fill ModelState, and invalid input
            // is reported back without being stored.
            if(!ModelState.IsValid)
            {
                response.SetError(ModelState);
            }
            else
            {
                // This replaces the whole stored record for that domain; fields left null are not
                // merged with earlier values.
                KeyValueStoreHelper.SetSerialized(entityHelper, model.Id.Value, StorageKey, model);
                response.Data = model;
                response.Succes = true;
            }

            return Json(response);
        }

        [AuthorizationRequired(false)]
        [Route("/.well-known/security.txt")]
        [Route("/security.txt")]
        public virtual IActionResult SecurityTxt()
        {
            using var entityHelper = EntityHelper.Create();

            // The domain comes from the request context, not from input, so each host serves only
            // its own record, and a host with no record gets a not-found result.
            var model = KeyValueStoreHelper.Deserialize<SecurityTxtModel>(entityHelper, RequestContext.Domain.Id, StorageKey);
            if (model == null)
                throw new PageNotFoundException();

            var builder = new StringBuilder();
            // Each optional field is written only when set, and Contact is prefixed with mailto: so
            // it must be stored as a bare address.
            if(model.Contact != null)
                builder.AppendLine($"Contact: mailto:{model.Contact}");

            // When Expires is unset, the value is one month after the server's local time at the
            // moment of the request, in round-trip "O" format, so it keeps moving forward.
            if(model.Expires != null)
                builder.AppendLine($"Expires: {model.Expires.Value:O}");
            else
                builder.AppendLine($"Expires: {DateTime.Now.AddMonths(1):O}");

            if(model.Encryption != null)
                builder.AppendLine($"Encryption: {model.Encryption}");

            if(model.Acknowledgments != null)
                builder.AppendLine($"Acknowledgments: {model.Acknowledgments}");

            if(model.PreferredLanguages != null)
                builder.AppendLine($"Preferred-Languages: {model.PreferredLanguages.Select(p => p.ToString()).Combine(", ")}");

            if (model.Canonical != null)
                builder.AppendLine($"Canonical: {model.Canonical}");
            else
                builder.AppendLine($"Canonical: {Url.Canonical<CmsSecurityController>(c => c.SecurityTxt(), RequestContext)}");

            if (model.Policy != null)
                builder.AppendLine($"Policy: {model.Policy}");

            if (model.Hiring != null)
                builder.AppendLine($"Hiring: {model.Hiring}");

            if (model.CSAF != null)
                builder.AppendLine($"CSAF: {model.CSAF}");

            // Only the lines for fields that are set appear, apart from Expires and Canonical,
            // which always get a line.
            return Content(builder.ToString());
        }
        #endregion
    }

    public class SecurityTxtModel
    {
        #region Properties

        /// <summary>
        /// Marks the domain id as the key field.
        /// </summary>
        [DomainField(DomainFieldIndex.Key)]
        public virtual uint? Id { get; set; }

        [Required]
        public virtual string Contact { get; set; }

        public virtual DateTime? Expires { get; set; }

        [Url]
        public virtual string Encryption { get; set; }

        [Url]
        public virtual string Acknowledgments { get; set; }

        public virtual List<AvailableCultures> PreferredLanguages { get; set; }

        [Url]
        public virtual string Canonical { get; set; }

        [Url]
        public virtual string Policy { get; set; }

        [Url]
        public virtual string Hiring { get; set; }

        [Url]
        public virtual string CSAF { get; set; }

        #endregion
    }
}
