using System.Collections.Generic;
using Dratavo.Connect.Common.Attributes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Support.Tests;

public class DisableFormValueModelBindingTests
{
    [Fact]
    public void Upload_actions_bind_nothing_from_the_form()
    {
        var factories = new List<IValueProviderFactory>
        {
            new FormValueProviderFactory(), new FormFileValueProviderFactory(),
            new JQueryFormValueProviderFactory(), new QueryStringValueProviderFactory()
        };
        var context = new ResourceExecutingContext(
            new ActionContext(new DefaultHttpContext(), new RouteData(), new ActionDescriptor()),
            new List<IFilterMetadata>(), factories);

        new DisableFormValueModelBindingAttribute().OnResourceExecuting(context);

        Assert.IsType<QueryStringValueProviderFactory>(Assert.Single(factories));
    }
}
