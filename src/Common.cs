/*
 * Holds process-wide flags in static fields behind a lazily created single instance; the extract
 * flag turns false once SingleMethod is called a second time, while the load-resources flag is
 * read and written through static methods.
 */
namespace M2Hub {
    /// <summary>  
    /// 单例，保存资源加载状态
    /// </summary>  
    public class Common
    {
        // 定义一个静态变量来保存类的实例
        private static Common singleIntance;
        private Common() { }

        public static Common SingleMethod() {
            if (singleIntance == null)
            {
                singleIntance = new Common();
            } else
            {
                // Any call after the first clears the flag, so GetIsExtracet reports true only
                // until SingleMethod is called again.
                isExtractRes = false;
            }
            return singleIntance;
        }

        private static bool isExtractRes = true;

        public bool GetIsExtracet()
        {
            return isExtractRes;
        }

        /// <summary>  
        /// 表示该程序当前是否已经从zip包里加载了资源包
        /// </summary>
        private static bool isLoadResources = false;
        /// <summary>  
        /// 表示该程序当前是否已经从zip包里加载了资源包
        /// </summary>  
        public static bool GetIsLoadResources()
        {
            return isLoadResources;
        }
        /// <summary>  
        /// 表示该程序当前是否已经从zip包里加载了资源包
        /// </summary>  
        public static void SetIsLoadResources(bool isLoad)
        {
            isLoadResources = isLoad;
        }


        public static Common instance = null;
    }
}
