/*
 * Keeps a reactive list of chat status presets, each pairing a presence state with a message, and
 * stores user-added presets in an XML settings file. The constructor adds three built-in presets,
 * then appends any presets read from that file. Adding or removing a preset updates the list and
 * then rewrites the file, while Connect exposes the list as keyed change sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYTEREN.Domain.Services.Chat.Models;
using CYTEREN.Domain.Models.Events;
using DynamicData;
using DynamicData.Kernel;
using CYTEREN.Utils;

namespace CYTEREN.Domain.Services.Chat
{
    public class ChatStatusPresetsService : IChatStatusPresetsService
    {
        private const string XmlRoot = "ChatStatusPresets";

        // Presets
        private readonly ISourceList<ChatStatusPreset> _chatStatusPresets;

        /// <summary>
        /// Note: Reactive ist hier der Weg der ChatStatus-Anzeige.
        /// </summary>
        public IObservable<IChangeSet<ChatStatusPreset, string>> Connect()
        {
            // Each preset is keyed by its state and message joined with a slash, so an Away preset
            // with message "Lunch" gets "Away/Lunch"; presets with equal state and message share
            // one key.
            return _chatStatusPresets.Connect().AddKey(chatStatusPreset => $"{chatStatusPreset.XmppPresenceState}/{chatStatusPreset.Message}");
        }
        
        public ChatStatusPresetsService()
        {
            _chatStatusPresets = new SourceList<ChatStatusPreset>();
            
            LoadChatStatusPresets();
        }


        public void AddChatStatusPreset(XmppPresenceState xmppPresenceState, string message)
        {
            _chatStatusPresets.Add(new ChatStatusPreset
            {
                XmppPresenceState = xmppPresenceState,
                Message = message
            });
            // Every change rewrites the whole file at once.
            SaveChatStatusPresets();
        }

        public void RemoveChatStatusPreset(ChatStatusPreset chatStatusPreset)
        {
            _chatStatusPresets.Remove(chatStatusPreset);
            SaveChatStatusPresets();
        }

        public void SaveChatStatusPresets()
        {
            string path = CommonUtils.GetCombinedSettingsPath("chatstatuspresets.xml");
            List<ChatStatusPreset> chatStatusPresetsToSave =
                _chatStatusPresets.Items.Where(x => !x.IsDefault).ToList();

            XmlUtils.SaveXmlFile(path, chatStatusPresetsToSave, XmlRoot);
        }

        private void LoadChatStatusPresets()
        {
            // Defaults go in before the file is read, so they come first in the list.
            AddDefaultStatusPresets();
            
            var loadedChatStatusPresets = XmlUtils.LoadXmlFile<List<ChatStatusPreset>>(
                CommonUtils.GetCombinedSettingsPath("chatstatuspresets.xml"), 
                null, 
                XmlRoot);

            // A null result, the fallback passed above, leaves only the defaults.
            if (loadedChatStatusPresets == null)
            {
                return;
            }

            _chatStatusPresets.AddRange(loadedChatStatusPresets);
        }
        
        private void AddDefaultStatusPresets()
        {
            _chatStatusPresets.AddRange(new List<ChatStatusPreset>
            {
                new(XmppPresenceState.Available),
                new(XmppPresenceState.Away),
                new(XmppPresenceState.DoNotDisturb)
            });
        }
    }
}
