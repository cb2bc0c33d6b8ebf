using System.Collections.Generic;
using Resto.Front.Api.VELRERIA.DebonePlugin.Models;

namespace Resto.Front.Api.VELRERIA.DebonePlugin
{
    internal interface IDeboneQueue
    {
        List<DeboneResultDto> GetAll();
        void Add(DeboneResultDto deboneResultDto);
        void Update(DeboneResultDto deboneResultDto);
        void Remove(string id);
    }
}
