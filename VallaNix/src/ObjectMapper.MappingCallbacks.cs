/*
 * Supplies AutoMapper member-configuration callbacks for ObjectMapper. Each method receives the
 * option for one destination member and tells it how to compute that member from the source. The
 * loader and vehicle mappings build their lambdas as expression trees by hand, finding property
 * accessors by name through reflection, so AutoMapper receives expressions rather than delegates.
 * One shared Instance exposes the callbacks, and the class holds no state.
 */
using System;

using AutoMapper;

namespace VallaNix
{
	public static partial class ObjectMapper
	{

        private sealed partial class MappingCallbacks
        {
            /// <summary>
            /// Shared instance; the methods read no fields, so one instance serves every mapping.
            /// </summary>
            public static readonly ObjectMapper.MappingCallbacks Instance = new ObjectMapper.MappingCallbacks();

            public MappingCallbacks()
            {
            }

            /// <summary>
            /// A null DefaultUnit maps to a null id instead of throwing; a cargo without a default
            /// unit gets DefaultUnitId null.
            /// </summary>
            internal void MapCargoDefaultUnitId(AutoMapper.IMemberConfigurationExpression<EndpointCargos.CargoDto, RealmCargo, System.Nullable<long>> opt)
            {
                opt.MapFrom<System.Nullable<long>>(c => c.DefaultUnit != null ? c.DefaultUnit.Id : null);
            }

            internal void MapDriverRequestLoader(AutoMapper.IMemberConfigurationExpression<RealmLoadingRequest, DriverLoadingRequestDto, LoaderDto> opt)
            {
                // The tree is equivalent to lr => new LoaderDto { Ident = lr.LoaderIdent }.
                // Because the accessors are found by their get_ and set_ names, renaming either
                // property makes GetMethod return null, and building the binding then fails.
                System.Linq.Expressions.ParameterExpression a = System.Linq.Expressions.Expression.Parameter(typeof(RealmLoadingRequest), "lr");
                opt.MapFrom<LoaderDto>(System.Linq.Expressions.Expression.Lambda<System.Func<RealmLoadingRequest, LoaderDto>>(System.Linq.Expressions.Expression.MemberInit(System.Linq.Expressions.Expression.New(typeof(LoaderDto)), new System.Linq.Expressions.MemberBinding[]{System.Linq.Expressions.Expression.Bind(typeof(LoaderDto).GetMethod("set_Ident", new System.Type[] { typeof(string) }), System.Linq.Expressions.Expression.Property(a, typeof(RealmLoadingRequest).GetMethod("get_LoaderIdent", new System.Type[] { })))}), new System.Linq.Expressions.ParameterExpression[]{a}));
            }

            /// <summary>
            /// Builds the same tree as MapDriverRequestLoader, here for the loader-side request
            /// DTO.
            /// </summary>
            internal void MapLoaderRequestLoader(AutoMapper.IMemberConfigurationExpression<RealmLoadingRequest, LoaderLoadingRequestDto, LoaderDto> opt)
            {
                System.Linq.Expressions.ParameterExpression a = System.Linq.Expressions.Expression.Parameter(typeof(RealmLoadingRequest), "lr");
                opt.MapFrom<LoaderDto>(System.Linq.Expressions.Expression.Lambda<System.Func<RealmLoadingRequest, LoaderDto>>(System.Linq.Expressions.Expression.MemberInit(System.Linq.Expressions.Expression.New(typeof(LoaderDto)), new System.Linq.Expressions.MemberBinding[]{System.Linq.Expressions.Expression.Bind(typeof(LoaderDto).GetMethod("set_Ident", new System.Type[] { typeof(string) }), System.Linq.Expressions.Expression.Property(a, typeof(RealmLoadingRequest).GetMethod("get_LoaderIdent", new System.Type[] { })))}), new System.Linq.Expressions.ParameterExpression[]{a}));
            }

            internal void MapLoaderRequestVehicle(AutoMapper.IMemberConfigurationExpression<RealmLoadingRequest, LoaderLoadingRequestDto, VehicleDto> opt)
            {
                // The tree creates a VehicleDto from the request's ident, registration number and
                // phone, plus a nested VehicleContractorDto whose Name is the request's
                // contractor. An accessor that cannot be found by name makes building the tree
                // fail.
                System.Linq.Expressions.ParameterExpression a = System.Linq.Expressions.Expression.Parameter(typeof(RealmLoadingRequest), "lr");
                opt.MapFrom<VehicleDto>(System.Linq.Expressions.Expression.Lambda<System.Func<RealmLoadingRequest, VehicleDto>>(System.Linq.Expressions.Expression.MemberInit(System.Linq.Expressions.Expression.New(typeof(VehicleDto)), new System.Linq.Expressions.MemberBinding[]{System.Linq.Expressions.Expression.Bind(typeof(VehicleDto).GetMethod("set_Ident", new System.Type[] { typeof(string) }), System.Linq.Expressions.Expression.Property(a, typeof(RealmLoadingRequest).GetMethod("get_VehicleIdent", new System.Type[] { }))), System.Linq.Expressions.Expression.Bind(typeof(VehicleDto).GetMethod("set_RegNr", new System.Type[] { typeof(string) }), System.Linq.Expressions.Expression.Property(a, typeof(RealmLoadingRequest).GetMethod("get_VehicleRegNo", new System.Type[] { }))), System.Linq.Expressions.Expression.Bind(typeof(VehicleDto).GetMethod("set_Telephone", new System.Type[] { typeof(string) }), System.Linq.Expressions.Expression.Property(a, typeof(RealmLoadingRequest).GetMethod("get_VehiclePhone", new System.Type[] { }))), System.Linq.Expressions.Expression.Bind(typeof(VehicleDto).GetMethod("set_Cotractor", new System.Type[] { typeof(VehicleContractorDto) }), System.Linq.Expressions.Expression.MemberInit(System.Linq.Expressions.Expression.New(typeof(VehicleContractorDto)), new System.Linq.Expressions.MemberBinding[]{System.Linq.Expressions.Expression.Bind(typeof(VehicleContractorDto).GetMethod("set_Name", new System.Type[] { typeof(string) }), System.Linq.Expressions.Expression.Property(a, typeof(RealmLoadingRequest).GetMethod("get_VehicleContractor", new System.Type[] { })))}))}), new System.Linq.Expressions.ParameterExpression[]{a}));
            }

            /// <summary>
            /// Inverts the flag, so it is true for acknowledgements not yet synchronized with the
            /// backend.
            /// </summary>
            internal bool IsNotSynchronizedWithBackend(RealmCustomerAcknowledgement a)
            {
                return !a.SynchronizedWithBackend;
            }
        }

        /// <summary>
        /// Wraps one loading-requests response in a value-type field.
        /// </summary>
        private struct LoadingRequestsResponseHolder
        {
            public EndpointLoadingRequests.ReponseDto response;
        }
    };
}
