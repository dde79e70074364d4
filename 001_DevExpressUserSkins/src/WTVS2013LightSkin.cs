/*
 * Supplies two fixed skin strings through a read-only property.
 */
namespace DevExpress.UserSkins {
    public class WTVS2013LightSkin {
        public WTVS2013LightSkin() {
        }
        public string[] SkinInfo1 {
            get {
                // Each read builds a new array, so changing one never affects later reads.
                return new string[] { "OBRETIX-VS2013Light", "wt-vs2013light." };
            }
        }
    }
}
