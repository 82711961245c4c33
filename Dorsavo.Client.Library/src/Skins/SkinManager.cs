using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dorsavo.Common;
using Dorsavo.Utils;

namespace Dorsavo.Skins
{
    /// <summary>
    /// 皮肤管理：从 Skins 目录加载实现 ISkinIntf 的皮肤，按名称切换当前皮肤并通知监听者
    /// </summary>
    public static class SkinManager
    {
        /// <summary>默认皮肤名(Dorsavo.Skin.Default)</summary>
        public const string DefaultSkinName = "Default";

        private static List<ISkinIntf> _skins;
        private static ISkinIntf _currentSkin;

        /// <summary>
        /// 当前皮肤改变时
        /// </summary>
        public static event Action<ISkinIntf> OnSkinChanged;

        /// <summary>
        /// 当前皮肤，未设置时为默认皮肤；Skins 目录中没有皮肤时为 null
        /// </summary>
        public static ISkinIntf CurrentSkin
        {
            get
            {
                if (_currentSkin == null)
                {
                    _currentSkin = FindSkin(DefaultSkinName);
                    if (_currentSkin != null) _currentSkin.LoadThemes();
                }
                return _currentSkin;
            }
        }

        /// <summary>
        /// Skins 目录中的全部皮肤(只加载一次)
        /// </summary>
        public static List<ISkinIntf> GetSkins()
        {
            if (_skins == null)
            {
                List<ISkinIntf> skins = new List<ISkinIntf>();
                if (Directory.Exists(ClientEntry.SkinsDir))
                {
                    foreach (string fileName in Directory.GetFiles(ClientEntry.SkinsDir, "*.dll"))
                    {
                        Assembly assembly = ReflectUtils.LoadCacheAssembly(fileName);
                        foreach (Type type in assembly.GetTypes())
                        {
                            if (typeof(ISkinIntf).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                                skins.Add((ISkinIntf)Activator.CreateInstance(type, true));
                        }
                    }
                }
                _skins = skins;
            }
            return _skins;
        }

        /// <summary>
        /// 按名称切换当前皮肤，名称不存在时用默认皮肤
        /// </summary>
        public static void SetCurrentSkin(string skinName)
        {
            ISkinIntf skin = FindSkin(skinName) ?? FindSkin(DefaultSkinName);
            if (skin == null || skin == _currentSkin) return;

            _currentSkin = skin;
            skin.LoadThemes();
            if (OnSkinChanged != null)
                OnSkinChanged(skin);
        }

        private static ISkinIntf FindSkin(string skinName)
        {
            return GetSkins().FirstOrDefault(s => string.Equals(s.SkinName, skinName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
