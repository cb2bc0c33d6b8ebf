using System;
using System.Linq;
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;
using Resto.Front.Api.VELRERIA.DebonePlugin.Transport.TransportModels;

namespace Resto.Front.Api.VELRERIA.DebonePlugin.Transport
{
    /// <summary>
    /// Sends a debone result as a transformation document: token, create, post. Every failure is
    /// logged and returns false.
    /// </summary>
    internal sealed class TransportManager : IDeboneTransport
    {
        private readonly TransportApi transportApi;
        private readonly TransportSettings settings;
        private readonly ILog log;

        public TransportManager(TransportApi transportApi, TransportSettings settings, ILog log)
        {
            this.transportApi = transportApi;
            this.settings = settings;
            this.log = log;
        }

        public bool Send(DeboneResultDto deboneResultDto)
        {
            try
            {
                var token = transportApi.GetToken().GetAwaiter().GetResult();
                if (!token.IsSuccess)
                {
                    log.Warn("Cannot get token: " + token.Error);
                    return false;
                }

                // A result that already carries a DocumentId was created before, so it is only
                // posted and never created twice.
                if (deboneResultDto.DocumentId == null)
                {
                    var created = transportApi.CreateSubstitutionDocument(CreateRequest(deboneResultDto)).GetAwaiter().GetResult();
                    if (!created.IsSuccess)
                    {
                        log.Warn("Cannot create transformation document: " + created.Error);
                        return false;
                    }
                    deboneResultDto.DocumentId = created.Value;
                    log.Info($"Transformation document {created.Value} created");
                }

                var posted = transportApi.PostSubstitutionDocument(new PostSubstitutionDocumentRequest { DocumentId = deboneResultDto.DocumentId }).GetAwaiter().GetResult();
                if (!posted.IsSuccess)
                {
                    log.Warn($"Cannot post transformation document {deboneResultDto.DocumentId}: {posted.Error}");
                    return false;
                }
                log.Info($"Transformation document {deboneResultDto.DocumentId} posted");
                return true;
            }
            catch (Exception e)
            {
                log.Error("Cannot send debone data to server", e);
                return false;
            }
        }

        private CreateSubstitutionDocumentRequest CreateRequest(DeboneResultDto deboneResultDto)
        {
            return new CreateSubstitutionDocumentRequest
            {
                OrgId = settings.OrganizationId,
                StorageId = settings.StorageId,
                DateTime = deboneResultDto.Date + "T" + settings.SubstitutionRecordTime,
                Comment = deboneResultDto.UserName,
                Items = deboneResultDto.Items.Select(x => new SubstitutionDocumentItem { ProductId = x.ProductId, Amount = x.Amount }).ToList(),
                ResultProductId = settings.DebonedChickenId,
                ResultUomId = settings.DebonedChickenUomId,
                ResultAmount = deboneResultDto.Amount,
            };
        }
    }
}
