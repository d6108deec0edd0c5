namespace Redemption { public interface _ISafeItem {} }
