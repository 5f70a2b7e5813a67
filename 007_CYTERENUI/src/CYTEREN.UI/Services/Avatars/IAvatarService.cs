/*
 * Adds an avatar by hash and data asynchronously; TryGet looks one up by hash without awaiting.
 */
using System.Threading.Tasks;
using CYTEREN.UI.Services.Avatars.Models;

namespace CYTEREN.UI.Services.Avatars
{
    public interface IAvatarService
    {
        Task<Avatar> AddAsync(string avatarHash, byte[] avatarData);

        bool TryGet(string avatarHash, out Avatar avatar);
    }
}
